// Scene builders: the objects of each scene with their real components and serialized fields, as the Unity scenes hold them (Init, Home, Theme0-7).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Build;

static partial class Scenes
{
    /// <summary>
    /// Maps each scene name to the method that builds it; Theme0 to Theme7 share one builder that
    /// takes the theme number.
    /// </summary>
    public static void Register()
    {
        SceneManager.builders["Init"] = Init;
        SceneManager.builders["Home"] = Home;
        for (int i = 0; i < 8; i++)
        {
            // A copy per pass is needed because the lambda captures a variable: a for loop has one
            // shared i, so without theme every builder would run Theme(8) once the loop ends.
            int theme = i;
            SceneManager.builders["Theme" + i] = () => Theme(theme);
        }
    }

    /// <summary>
    /// Builds one object per service, each with its component and serialized fields, and ends with
    /// a canvas holding only the scene fader.
    /// </summary>
    static void Init()
    {
        // A linear curve through (0,0) and (1,1): it gives back every t in 0..1 unchanged, e.g.
        // 0.25 at 0.25.
        Obj("Configuration").AddComponent<Configuration>().defaultCurve = AnimationCurve.Linear(0, 0, 1, 1);
        Obj("RemoteCfg").AddComponent<RemoteCfg>();
        Obj("FirebaseSDK").AddComponent<FirebaseSDK>();
        Obj("AnalyticHelper").AddComponent<AnalyticHelper>();

        GameObject ads = Obj("AdsManager");
        AdsManager adsManager = ads.AddComponent<AdsManager>();
        // A single AdIronSource serves as both the main and the secondary ad network, and the
        // secondary country list is empty rather than null.
        AdIronSource ironSource = ads.AddComponent<AdIronSource>();
        ironSource.androidAppKey = "ironsource-app-key";
        adsManager.mainAdn = ironSource;
        adsManager.secondaryAdn = ironSource;
        adsManager.secondaryCountries = new List<string>();
        ads.AddComponent<AppsFlyerInit>().appsFlyerKey = "appsflyer-dev-key";
        ads.AddComponent<SoomlaAdsTrackingManager>().appKey = "soomla-app-key";

        Obj("InAppPurchaser").AddComponent<InAppPurchaser>();

        CoreData coreData = Obj("CoreData").AddComponent<CoreData>();
        coreData.achievementList = new List<AchievementObj>();
        // Every AchievementType but NONE gets one entry, with its goal taken from its name by
        // AchievementValue.
        foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
        {
            if (type != AchievementType.NONE) coreData.achievementList.Add(new AchievementObj { type = type, value = AchievementValue(type) });
        }
        // Twelve gradients from white to a color stepped by t = i/11, from (1, 0.3, 0.2) at i = 0
        // to (0.2, 0.5, 1) at i = 11; i = 5 gives t ≈ 0.455 and about (0.64, 0.39, 0.56).
        coreData.ballGradient = new Gradient[12];
        for (int i = 0; i < coreData.ballGradient.Length; i++)
        {
            Color c = Color.Lerp(new Color(1, 0.3f, 0.2f), new Color(0.2f, 0.5f, 1), i / 11f);
            coreData.ballGradient[i] = new Gradient { colorKeys = new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(c, 1) } };
        }

        Obj("CoreUser").AddComponent<CoreUser>();
        Obj("RemoteFilesData").AddComponent<RemoteFilesData>();
        Obj("LocalizationManager").AddComponent<LocalizationManager>();
        Obj("SuperpoweredSDK").AddComponent<SuperpoweredSDK>();
        GameObject sound = Obj("SoundManager");
        sound.AddComponent<AudioPlayer>();
        sound.AddComponent<SoundManager>();
        Fader(UI("Canvas").transform);
    }

    // Goals of the achievements; 0 means "all" (songs, stars, balls, themes).
    static int AchievementValue(AchievementType type)
    {
        // A name ending in _ALL gives 0; otherwise the text after the last underscore is parsed,
        // so a name like X_25 gives 25 and one with no number there gives 1; with no underscore,
        // LastIndexOf gives -1 and the whole name is parsed.
        string name = type.ToString();
        int value;
        if (name.EndsWith("_ALL")) return 0;
        return int.TryParse(name.Substring(name.LastIndexOf('_') + 1), out value) ? value : 1;
    }

    // The loading screen and the waiting overlay of a scene.
    static void Fader(Transform canvas)
    {
        // loading and overlay are children of the fader, each with its own localized text;
        // progressText, starting at 0%, lives inside loading, so it shows only while loading is
        // active.
        SceneFader fader = UI("SceneFader", canvas).AddComponent<SceneFader>();
        fader.loading = UI("Loading", fader.transform, false);
        Localized("Title", fader.loading.transform, "LOADING");
        fader.progressText = Label("Progress", fader.loading.transform, "0%");
        fader.overlay = UI("Overlay", fader.transform, false);
        Localized("Text", fader.overlay.transform, "PLEASE_WAIT");
    }

    static TopBar TopBar(Transform canvas, bool score)
    {
        TopBar bar = UI("TopBar", canvas).AddComponent<TopBar>();
        bar.diamiondText = Label("Diamonds", bar.transform);
        bar.scoreText = Label("Score", bar.transform, "0", score);
        return bar;
    }

    /// <summary>
    /// Builds a play scene; themeId (0 to 7) changes only the hues of the three skin sets, so the
    /// theme scenes differ in colors alone.
    /// </summary>
    static void Theme(int themeId)
    {
        GameObject camera = Obj("Main Camera", null, new Vector3(0, 6, -7));
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<Follow>();
        // Behind the camera, so a passed tile respawns between two landings and the count of spawns steps once a landing.
        GameObject collector = Obj("Colletor", camera.transform, new Vector3(0, 0, -4));
        // Kinematic, so physics never moves it, while the rigidbody still lets its box take part
        // in contact events as it rides with the camera.
        collector.AddComponent<Rigidbody>().isKinematic = true;
        Box(collector, new Vector3(60, 40, 2));
        collector.AddComponent<Colletor>();
        // Like the collector, the death trigger is a camera child and keeps its offset as the
        // camera moves: a 200 by 200 floor 9.5 below and 40 ahead of the camera in its local
        // space.
        GameObject death = Obj("DeathTrigger", camera.transform, new Vector3(0, -9.5f, 40));
        Box(death, new Vector3(200, 1, 200));
        death.AddComponent<DeathTrigger>();

        // The GameController updates before the Ball, so auto play's steering has the last word.
        Obj("GameController").AddComponent<GameController>();
        Ball ball = Obj("Ball", null, new Vector3(0, 1, 0)).AddComponent<Ball>();
        ball.tag = "Ball";
        ball.mr = ball.gameObject.AddComponent<MeshRenderer>();
        ball.rb = ball.gameObject.AddComponent<Rigidbody>();
        ball.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
        ball.roundLight = Add<Light>("Light", ball.transform);
        ball.brokenEffect = Add<ParticleSystem>("BrokenEffect");

        GameItems items = Obj("GameItems").AddComponent<GameItems>();
        items.starManager = Obj("Stars", items.transform, false).AddComponent<StarManager>();
        items.starManager.stars = new GameObject[3];
        items.starManager.effects = new ParticleSystem[3];
        // stars[i] and effects[i] are built in the same pass, so the two arrays are paired by
        // index.
        for (int i = 0; i < 3; i++)
        {
            items.starManager.stars[i] = Obj("Star" + i, items.starManager.transform, new Vector3(0, 1, 0));
            items.starManager.effects[i] = Add<ParticleSystem>("Effect" + i, items.starManager.transform, false);
        }
        items.trailParticleSystem = Add<ParticleSystem>("Trail", items.transform);
        Add<ParticleSystem>("Smoke", items.trailParticleSystem.transform);
        // GameItems gets the ball's own broken effect, not a new one, so both fields refer to one
        // particle system.
        items.brokenEffect = ball.brokenEffect;
        items.brustEffect = Add<ParticleSystem>("BrustEffect", items.transform);
        items.burnedEffect = Add<ParticleSystem>("BurnedEffect", items.transform);
        items.shadowBall = Obj("ShadowBall", items.transform);
        items.diamond = Obj("Diamond", items.transform, false);
        // The diamond holder carries no component; its Gem child holds the Diamond script, its
        // renderer, its effect and a unit Box.
        GameObject gem = Obj("Gem", items.diamond.transform, new Vector3(0, 1, 0));
        Diamond diamond = gem.AddComponent<Diamond>();
        diamond.mesh = gem.AddComponent<MeshRenderer>();
        diamond.effect = gem.AddComponent<ParticleSystem>();
        Box(gem, Vector3.one);

        GameObject canvas = UI("Canvas");
        GameObject background = UI("Background", canvas.transform);
        Spawner spawner = Obj("Spawner").AddComponent<Spawner>();
        spawner.followCamera = camera;
        spawner.skinSet = new SkinSet[3];
        // An empty array rather than null, so reading its Length gives 0.
        spawner.colorSub = new Color[0];
        for (int i = 0; i < spawner.skinSet.Length; i++)
        {
            // Spreads the 24 theme-skin pairs over hue = n/24 for n = 3*themeId + i, from 0 to
            // 23/24; e.g. theme 2, skin 1 gives 7/24 ≈ 0.29, a block color of about (0.55, 0.75,
            // 0.6) and a road color of (0.29, 0.3, 0.5).
            float hue = (themeId * 3 + i) / 24f;
            spawner.skinSet[i] = new SkinSet
            {
                bg = Img("Background" + i, background.transform),
                blockColor = new Color(0.4f + hue / 2, 0.9f - hue / 2, 0.6f),
                roadColor = new Color(hue, 0.3f, 0.5f),
                road = new Texture2D(4, 4) { name = "Road" + i },
                blockSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero),
                shadowSprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero),
                psTexture = new Texture2D(4, 4)
            };
        }
        spawner.groundParts = new List<MeshRenderer>();
        for (int i = 0; i < 3; i++)
        {
            // Three grounds laid along z at 0, L and 2L for L = Spawner.groundPathLength, each L
            // deep and at y = -10, with their renderers kept in that order in groundParts.
            GameObject ground = Obj("Ground" + i, spawner.transform, new Vector3(0, -10, i * Spawner.groundPathLength));
            ground.tag = "Ground";
            Box(ground, new Vector3(10, 1, Spawner.groundPathLength));
            spawner.groundParts.Add(ground.AddComponent<MeshRenderer>());
        }

        // UIController sits on the canvas, so ui.transform is the canvas's transform and every
        // screen built from ui below is a direct canvas child.
        UIController ui = canvas.AddComponent<UIController>();
        TopBar(canvas.transform, true);
        ui.gameui = UI("GameUI", canvas.transform);
        Localized("Tip", ui.gameui.transform, "TAP_TO_PLAY");
        ui.pauseui = UI("Pause", canvas.transform, false).AddComponent<PauseUI>();
        Localized("Text", ui.pauseui.transform, "TAP_TO_RESUME");
        ContinueScreen(ui);
        GameOverScreen(ui);
        TouchTipScreen(ui);
        // The fader is built after all screens; Unity UI draws later children of a canvas over
        // earlier ones.
        Fader(canvas.transform);
    }

    static void ContinueScreen(UIController ui)
    {
        ui.continueui = UI("Continue", ui.transform, false);
        ContinueUI screen = ui.continueui.AddComponent<ContinueUI>();
        Localized("Title", screen.transform, "CONTINUE");
        screen.scoreText = Label("Score", screen.transform);
        screen.priceText = Label("Price", Btn("Diamond", screen.transform, screen, "Diamond_Click").transform);
        Localized("Text", Btn("Video", screen.transform, screen, "Video_Click").transform, "WATCH_A_VIDEO");
        Localized("Text", Btn("Cancel", screen.transform, screen, "Cancel").transform, "NO_THANKS");
    }

    // The tip that fades in over the tutorial's end before the game-over screen.
    static void TouchTipScreen(UIController ui)
    {
        TouchTip tip = UI("TouchTip", ui.transform, false).AddComponent<TouchTip>();
        // The overlay image is on the tip object itself, and UIController keeps the object, not
        // the TouchTip component.
        tip.overlay = tip.gameObject.AddComponent<Image>();
        tip.title = Localized("Title", tip.transform, "TIPS");
        tip.text = Localized("Text", tip.transform, "TIPS_DESC");
        ui.touchTip = tip.gameObject;
    }

    static void GameOverScreen(UIController ui)
    {
        ui.gameover = UI("GameOver", ui.transform, false);
        GameCompletedUI screen = ui.gameover.AddComponent<GameCompletedUI>();
        screen.scoreText = Label("Score", screen.transform);
        screen.bestText = Label("Best", screen.transform);
        screen.diamondText = Label("Diamonds", screen.transform);
        screen.stars = new GameObject[3];
        for (int i = 0; i < 3; i++) screen.stars[i] = Label("Star" + i, screen.transform, "*").gameObject;
        Localized("Text", Btn("Replay", screen.transform, screen, "Replay").transform, "REPLAY");
        Localized("Text", Btn("Home", screen.transform, screen, "Home").transform, "HOME");
        // These two go through PopupBtn, which is given only a name, not the screen and a handler
        // name as Btn is.
        Localized("Text", PopupBtn("LuckySpin", screen.transform, "LuckySpin").transform, "LUCKY_SPIN");
        Localized("Text", PopupBtn("X2Diamond", screen.transform, "X2Diamond").transform, "X2_DIAMONDS");
        screen.unlockBall = Btn("NextBall", screen.transform, screen, "NextBall_Click").gameObject;
        Localized("Text", screen.unlockBall.transform, "UNLOCK_BALL");
        Obj("Ball", Obj("Container", screen.unlockBall.transform).transform).AddComponent<MeshRenderer>();
        screen.nextSong = Btn("NextSong", screen.transform, screen, "NextSong_Click").gameObject;
        screen.nextSongText = Label("Text", screen.nextSong.transform);
    }
}

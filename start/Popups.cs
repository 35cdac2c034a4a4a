// Popup prefab builders ("Prefabs/<name>"): each popup's component on a root with the Window it animates, the children and fields its code finds, and the buttons a user needs, as the Unity prefabs hold them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Build;

static partial class Prefabs
{
    static void RegisterPopups()
    {
        Resources.prefabs["Prefabs/MessagePopup"] = MessagePopup;
        Resources.prefabs["Prefabs/NeedDiamonds"] = NeedDiamonds;
        Resources.prefabs["Prefabs/Shop"] = Shop;
        Resources.prefabs["Prefabs/AchievementPopUp"] = AchievementPopUp;
        Resources.prefabs["Prefabs/Challenge"] = Challenge;
        Resources.prefabs["Prefabs/DevInfo"] = DevInfo;
        Resources.prefabs["Prefabs/FreeVideo"] = FreeVideo;
        Resources.prefabs["Prefabs/RateUs"] = RateUs;
        Resources.prefabs["Prefabs/DailyGift"] = DailyGift;
        Resources.prefabs["Prefabs/LuckySpin"] = LuckySpin;
        Resources.prefabs["Prefabs/LanguageSelection"] = LanguageSelection;
        Resources.prefabs["Prefabs/Credit"] = Credit;
        Resources.prefabs["Prefabs/ExitPopUp"] = ExitPopUp;
        Resources.prefabs["Prefabs/Tips"] = Tips;
        Resources.prefabs["Prefabs/UnlockPushSong"] = UnlockPushSong;
        Resources.prefabs["Prefabs/SongDetails"] = SongDetails;
        Resources.prefabs["Prefabs/FileSelector"] = FileSelector;
        Resources.prefabs["Prefabs/X2Diamond"] = X2Diamond;
        Resources.prefabs["Prefabs/AdsPurchase"] = AdsPurchase;
    }

    // The popup's root: its component (destroyed on close, as each opening instantiates the prefab), the dimming background and the Window, with a localized header.
    static T Root<T>(out Transform window, string header = null) where T : PopupUI
    {
        GameObject root = UI(typeof(T).Name);
        T popup = root.AddComponent<T>();
        popup.animate = PopUpAnimate.TOP;
        popup.destroyOnClose = true;
        popup.bg = root.AddComponent<Image>();
        window = UI("Window", root.transform).transform;
        if (header != null) Localized("Header", window, header);
        return popup;
    }

    // A button calling the target's method, with a localized label.
    static Button Act(string name, Transform parent, Object target, string method, string key, params object[] args)
    {
        Button b = Btn(name, parent, target, method, args);
        Localized("Text", b.transform, key);
        return b;
    }

    static Button Close(Transform parent, PopupUI popup, string key = "CLOSE")
    {
        return Act("Close", parent, popup, "Close", key);
    }

    // A button calling the method of its own component (list item templates, which the popup clones, start inactive).
    static T Item<T>(string name, Transform parent, string method, bool active = false) where T : MonoBehaviour
    {
        Button b = Btn(name, parent, null, null);
        T item = b.gameObject.AddComponent<T>();
        b.onClick.AddPersistentListener(item, method);
        b.gameObject.SetActive(active);
        return item;
    }

    // A scrolling list straight under the root (Util.UpdateBannerContent makes room for the banner): returns its content.
    static RectTransform List(Transform root)
    {
        return (RectTransform)UI("Content", UI("ScrollView", root).transform).transform;
    }

    // The button that watches a video for diamonds (the home screen's VideoDiamondBtn).
    static GameObject VideoDiamond(string name, Transform parent)
    {
        VideoDiamondBtn b = Item<VideoDiamondBtn>(name, parent, "Video_Click", true);
        Localized("Text", b.transform, "WATCH_A_VIDEO");
        return b.gameObject;
    }

    static Sprite Blank()
    {
        return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
    }

    static GameObject MessagePopup()
    {
        Transform w;
        MessagePopup popup = Root<MessagePopup>(out w);
        popup.message = Label("Message", w);
        Close(w, popup, "OK");
        return popup.gameObject;
    }

    static GameObject NeedDiamonds()
    {
        Transform w;
        NeedDiamonds popup = Root<NeedDiamonds>(out w);
        popup.title = Label("Title", w);
        Act("Video", w, popup, "Video_Click", "WATCH_A_VIDEO");
        Close(w, popup, "NO_THANKS");
        return popup.gameObject;
    }

    // Package0 is the free video, Package1 removes ads, Package2-5 are diamonds; each Btn's first child holds the built-in price.
    static GameObject Shop()
    {
        Transform w;
        Shop popup = Root<Shop>(out w, "SHOP");
        popup.title = Label("Title", w);
        string[] prices = { null, "$1.99", "$0.99", "$2.99", "$4.99", "$9.99" };
        string[] diamonds = { null, null, "+100", "+350", "+800", "+2000" };
        for (int i = 0; i < prices.Length; i++)
        {
            Transform package = UI("Package" + i, w).transform;
            package.localPosition = Vector3.down * SongList.itemHeight * i;
            if (i == 0) VideoDiamond("Btn", package);
            else Label("Price", Btn("Btn", package, popup, "PurchasePackage", i).transform, prices[i]);
            if (i < 2) Localized("Text", package, i == 0 ? "FREE" : "REMOVE_ADS");
            else Label("Text", package, diamonds[i]);
        }
        Close(w, popup);
        return popup.gameObject;
    }

    static GameObject AchievementPopUp()
    {
        Transform w;
        AchievementPopUp popup = Root<AchievementPopUp>(out w, "ACHIEVEMENT_DONE");
        popup.achievementName = Label("Name", w);
        popup.diamondText = Label("Diamonds", w);
        Act("Claim", w, popup, "Claim", "CLAIM");
        return popup.gameObject;
    }

    static GameObject Challenge()
    {
        Transform w;
        Challenge popup = Root<Challenge>(out w, "NEW_CHALLENGE");
        popup.desc = Label("Desc", w);
        Close(w, popup, "OK");
        return popup.gameObject;
    }

    // The developer screen: the services' ids with a copy button each, the switches of Menu, the theme choice and the remote settings in Details.
    static GameObject DevInfo()
    {
        Transform w;
        DevInfo popup = Root<DevInfo>(out w);
        foreach (string service in new[] { "Firebase", "Facebook", "Ironsource", "Appsflyer", "Soomla" })
        {
            Transform row = UI(service, w).transform;
            Label("Name", row, service);
            Label("Value", row);
            Act("Button", row, null, null, "COPY");
        }
        Transform menu = UI("Menu", w).transform;
        foreach (string option in new[] { "DebugMode", "Superpowered", "AutoPlay", "Neon" })
        {
            Button b = Btn(option, menu, popup, option + "_Click");
            Label("Name", b.transform, option);
            Localized("Enable", b.transform, "ENABLE");
            Localized("Disable", b.transform, "DISABLE");
        }
        popup.themeSelection = UI("ThemeSelection", menu).AddComponent<Dropdown>();
        popup.themeSelection.onValueChanged.AddPersistentListener(popup, "ThemeSelection_Change");
        Act("Theme", menu, popup, "ShowThemeSelection", "THEME");
        Act("ShowSetting", menu, popup, "ShowSetting_Click", "SETTINGS");
        Act("Reset", menu, popup, "ResetGame", "RESET");
        Close(w, popup);
        Transform details = UI("Details", popup.transform, false).transform;
        Label("Text", UI("Content", UI("Viewport", UI("Scroll View", details).transform).transform).transform);
        Act("Close", details, popup, "CloseDetails", "CLOSE");
        return popup.gameObject;
    }

    // The free gifts: the hourly gift, the video diamonds button and a cloned item for each ball or song a video unlocks.
    static GameObject FreeVideo()
    {
        Transform w;
        FreeVideo popup = Root<FreeVideo>(out w, "FREE_GIFTS");
        Close(w, popup);
        FreeVideoItem hourly = Item<FreeVideoItem>("Hourly", w, "Button_Click", true);
        hourly.title = Label("Title", hourly.transform);
        hourly.text = Label("Text", hourly.transform);
        hourly.giftColorInactive = Color.gray;
        Img("Image", hourly.transform);
        UI("Play", hourly.transform, false);
        popup.container = List(popup.transform);
        popup.buttonVideoDiamond = VideoDiamond("VideoDiamond", popup.container);
        FreeVideoItem item = Item<FreeVideoItem>("Button", popup.container, "Button_Click");
        item.type = FREEVIDEO_TYPE.SONG;
        item.bg = item.GetComponent<Image>();
        item.title = Label("Title", item.transform);
        item.text = Label("Text", item.transform);
        item.ballPreview = Img("Ball", item.transform, false);
        Localized("Play", item.transform, "PLAY").gameObject.SetActive(false);
        popup.button = item.gameObject;
        return popup.gameObject;
    }

    static GameObject RateUs()
    {
        Transform w;
        RateUs popup = Root<RateUs>(out w, "RATE_US_DESC");
        Act("Rate", w, popup, "Rate", "RATE_US");
        Act("Later", w, popup, "RateLater", "LATER");
        Act("DontAsk", w, popup, "DontAsk", "DONT_ASK");
        return popup.gameObject;
    }

    // Five days, each a button (claiming, then playing the won ball or song) with its Item kinds; the previews of a won ball or song are cloned onto the day.
    static GameObject DailyGift()
    {
        Transform w;
        DailyGift popup = Root<DailyGift>(out w, "DAILY_GIFT");
        popup.receivedSprite = Blank();
        popup.days = new Image[5];
        for (int i = 0; i < popup.days.Length; i++)
        {
            Button day = Btn("Day" + i, w, popup, "Claim");
            Label("Day", day.transform, (i + 1).ToString());
            Transform item = UI("Item", day.transform).transform;
            Img("Ball", item);
            Img("Song", item);
            Label("Text", Img("Diamond", item).transform);
            popup.days[i] = day.GetComponent<Image>();
        }
        popup.diamonEffect = Add<ParticleSystem>("Effect", w, false).gameObject;
        popup.countDownText = Label("CountDown", w);
        Transform buttons = UI("Buttons", w).transform;
        popup.claimBtn = Act("Claim", buttons, popup, "Claim", "CLAIM").gameObject;
        Close(buttons, popup);
        Transform templates = UI("Templates", popup.transform, false).transform;
        popup.ballPreview = Preview("BallPreview", templates);
        popup.songPreview = Preview("SongPreview", templates);
        return popup.gameObject;
    }

    static GameObject Preview(string name, Transform parent)
    {
        GameObject preview = Img(name, parent).gameObject;
        Add<ParticleSystem>("Effect", preview.transform);
        Label("Text", preview.transform);
        return preview;
    }

    // Items "0".."4": diamonds, but item 3 is a ball or a song (a button to play it once won); the spin button sits in SpinArea, which hides after the last spin.
    static GameObject LuckySpin()
    {
        Transform w;
        LuckySpin popup = Root<LuckySpin>(out w, "LUCKY_SPIN");
        popup.items = new List<GameObject>();
        for (int i = 0; i < 5; i++)
        {
            Transform item = i == 3 ? Btn("3", w, popup, "BallSong_Click").transform : Img(i.ToString(), w).transform;
            if (i == 3)
            {
                Add<MeshRenderer>("Ball", item);
                Label("Text", UI("Song", item).transform);
            }
            else Label("Text", item);
            UI("Deactive", item, false);
            popup.items.Add(item.gameObject);
        }
        popup.activeBg = Img("ActiveBg", w).gameObject;
        popup.effect = Add<ParticleSystem>("Effect", w);
        popup.spinText = Label("Text", Btn("Spin", UI("SpinArea", w).transform, popup, "Spin_Click").transform);
        popup.closeBtn = Close(w, popup).gameObject;
        popup.closeBtn.SetActive(false);
        return popup.gameObject;
    }

    // One button a language column of the localization table, named like the column.
    static GameObject LanguageSelection()
    {
        Transform w;
        LanguageSelection popup = Root<LanguageSelection>(out w, "LANGUAGE");
        popup.langText = Label("Language", w);
        popup.langContainer = UI("Languages", w);
        string header = Resources.Load<TextAsset>("localization").text.Split('\n')[0].Trim();
        foreach (string language in header.Split(',').Skip(1))
        {
            Button b = Btn(language, popup.langContainer.transform, null, null);
            Label("Text", b.transform, language);
            UI("Deactive", b.transform);
        }
        popup.langActive = UI("Active", w);
        Close(w, popup);
        return popup.gameObject;
    }

    // A tap above the bottom strip closes it; taps on the strip count towards the developer screen.
    static GameObject Credit()
    {
        Transform w;
        Credit popup = Root<Credit>(out w, "CREDIT");
        popup.versionText = Label("Version", w);
        return popup.gameObject;
    }

    static GameObject ExitPopUp()
    {
        Transform w;
        ExitPopUp popup = Root<ExitPopUp>(out w, "EXIT_GAME");
        Act("Yes", w, popup, "QuitApplication", "YES");
        Act("No", w, popup, "Close", "NO");
        return popup.gameObject;
    }

    // Closes by itself, as style 2 shows no close button.
    static GameObject Tips()
    {
        Transform w;
        Tips popup = Root<Tips>(out w);
        popup.animate = PopUpAnimate.AUTO;
        popup.title1 = Localized("Title1", w, "TIPS").gameObject;
        popup.title2 = Localized("Title2", w, "HOW_TO_PLAY").gameObject;
        Localized("Text", w, "TIPS_DESC");
        popup.closeBtn = Close(w, popup).gameObject;
        return popup.gameObject;
    }

    static GameObject UnlockPushSong()
    {
        Transform w;
        UnlockPushSong popup = Root<UnlockPushSong>(out w);
        popup.title = Label("Title", w);
        Act("Unlock", w, popup, "Unlock_Click", "WATCH_A_VIDEO");
        Act("Cancel", w, popup, "Cancel", "NO_THANKS");
        return popup.gameObject;
    }

    static GameObject SongDetails()
    {
        Transform w;
        SongDetails popup = Root<SongDetails>(out w);
        popup.title = Label("Title", w);
        Act("Remove", w, popup, "Remove", "REMOVE");
        Close(w, popup);
        return popup.gameObject;
    }

    // The folders and mp3 files of the device's storage: Up, then the cloned file and folder items; Confirm asks before importing.
    static GameObject FileSelector()
    {
        Transform w;
        FileSelector popup = Root<FileSelector>(out w, "SELECT_SONG");
        Close(w, popup);
        popup.container = List(popup.transform);
        popup.upButton = Btn("Up", popup.container, popup, "Up_Click").gameObject;
        Label("Text", popup.upButton.transform, "..");
        FileSelectorItem file = Item<FileSelectorItem>("File", popup.container, "Item_Click");
        file.title = Label("Title", file.transform);
        popup.itemFile = file.gameObject;
        FileSelectorItem folder = Item<FileSelectorItem>("Folder", popup.container, "Item_Click");
        folder.title = Label("Title", folder.transform);
        Act("Add", folder.transform, folder, "Folder_Add", "ADD_FOLDER").gameObject.SetActive(false);
        popup.itemFolder = folder.gameObject;
        popup.confirmObj = UI("Confirm", popup.transform, false);
        Label("Text", popup.confirmObj.transform);
        Transform buttons = UI("Buttons", popup.confirmObj.transform).transform;
        Act("Yes", buttons, popup, "Confirm_Yes", "YES");
        Act("No", buttons, popup, "Confirm_No", "NO");
        return popup.gameObject;
    }

    static GameObject X2Diamond()
    {
        Transform w;
        X2Diamond popup = Root<X2Diamond>(out w, "X2_DIAMONDS");
        popup.diamondText = Label("Diamonds", w);
        Act("Video", w, popup, "X2Diamond_Click", "WATCH_A_VIDEO");
        Close(w, popup, "NO_THANKS");
        return popup.gameObject;
    }

    static GameObject AdsPurchase()
    {
        Transform w;
        AdsPurchase popup = Root<AdsPurchase>(out w, "REMOVE_ADS_DESC");
        Act("Purchase", w, popup, "PurchaseButton", "REMOVE_ADS");
        Close(w, popup);
        return popup.gameObject;
    }
}

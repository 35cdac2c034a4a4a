/*
 * Holds the game status, score counters and subscriber list, and runs the tap-to-start and
 * drag-to-steer loop. Start prepares the level once audio is ready. While the status is not LIVE,
 * a tap with the game UI shown calls GameStart, which notifies subscribers and launches the ball.
 * While LIVE, subscribers get onGame on each unpaused frame and GameInput steers the ball.
 * GameStop sets DIE, shows the continue, tutorial or game-over screen and notifies subscribers;
 * GameContinue counts revivals.
 */
using UnityEngine;
using System.Collections;
using System;

public class GameController : MonoBehaviour {
    public delegate void EventCall(GameSubscriber s);
    private float destination;
    [HideInInspector]
    public GameStatus game;
    [HideInInspector]
    public int score = 0;
    [HideInInspector]
    public int diamond = 0;
    [HideInInspector]
    public int perfectCountMax;
    [HideInInspector]
    public int replayCount = 0;
    [HideInInspector]
    public int stars = 0;
    [HideInInspector]
    public float pauseTime;
    public static GameController controller;
    public bool allowFS = true;
    public ParticleSystem streakPs;
    /// <summary>
    /// Created in Awake, which runs before other components' Start, where subscribers register.
    /// </summary>
    public ArrayList gameSubcribers;
    DateTime playTime;

    void Awake()
    {
        gameSubcribers = new ArrayList();
        controller = this;
        Input.multiTouchEnabled = false;
    }

    public void callEvent(EventCall call)
    {
        foreach(GameSubscriber s in gameSubcribers)
        {
            call(s);
        }
    }

    public void addSubcriber(GameSubscriber s)
    {
        gameSubcribers.Add(s);
    }

	void Start () {
        controller = this;
        if (SuperpoweredSDK.instance.IsReady())
        {
            GamePrepare();
        }
        else
        {
            Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("CANT_LOAD_SONG"), 1);
            
        }
        AnalyticHelper.Song(SONG_STATUS.song_start, Spawner.s.song, 0, 0, SONG_PLAY_COST.None);
        if(Configuration.instance.isTutorial)
        {
            AnalyticHelper.Tutorial("tutorial", 0, 0, 0, 0, 0);
            AnalyticHelper.Tutorial("tutorial_start", 0, 0, 0, 0, 0);
            Util.ShowPopUp("Tips").GetComponent<Tips>().SetStyle(2);
        }
    }
	
	// Update is called once per frame
	void Update ()
	{
        if (game == GameStatus.LIVE)
        {
            OnGame();
        }
        else
        {
            OffGame();
        }

    }

    Vector2 pos;
    float centerX;
    /// <summary>
    /// Resets per-run counters and leaves the status DIE, so OffGame waits for the first tap.
    /// </summary>
    public void GamePrepare()
    {
        allowFS = true;
        score = 0;
        diamond = 0;
        stars = 0;
        game = GameStatus.DIE;
        UIController.ui.gameui.SetActive(true);
        if (TopBar.instance != null)
        {
            TopBar.instance.GamePrepare();
        }
        Spawner.s.gamePrepare();
        if (streakPs != null)
        {
            streakPs.Clear();
            streakPs.Stop();
            if (streakPs.name == "Snow")
            {
                streakPs.Play();
            }
        }
    }

    public void GameStart()
    {
        playTime = DateTime.Now;
        game = GameStatus.LIVE;
        callEvent((GameSubscriber s) => { s.gameStart(); });
        Ball.b.RunBall();
        Spawner.s.Hit(Spawner.s.blockList[0], 0);
        if (streakPs != null)
        {
            streakPs.Play();
        }
        // PlayCount goes up only on the first run, not on revivals.
        if(replayCount == 0)
        {
            PlayerPrefs.SetInt("PlayCount", PlayerPrefs.GetInt("PlayCount",0)+1);
        }
    }

    public void GameContinue(SONG_PLAY_COST cost)
    {
        ++replayCount;
        AnalyticHelper.Song(SONG_STATUS.song_revival, Spawner.s.song, Spawner.s.savedMusicTime, replayCount, cost);
        UIController.ui.gameui.SetActive(true);
        TopBar.instance.ToggleScore(true);
        // Subscribers hear gameContinue only while the status is still DIE.
        if (game == GameStatus.DIE)
        {
            callEvent((GameSubscriber s) => { s.gameContinue(); });
        }
    }

    public void GameStop()
    {
        game = GameStatus.DIE;
        
        // The continue screen shows only while revivals remain, the score reaches Reborn_MinScore
        // and debug is off; otherwise the run ends and an interstitial may be requested.
        if (replayCount < RemoteCfg.GetInt(RemoteCfg.Key.Reborn_MaxReborn) && score >= RemoteCfg.GetInt(RemoteCfg.Key.Reborn_MinScore) && !Configuration.instance.isDebug)
        {
            UIController.ui.continueui.SetActive(true);
        }
        else
        {
            if (Configuration.instance.isTutorial)
            {
                UIController.ui.gameui.SetActive(false);
                UIController.ui.touchTip.SetActive(true);
            }
            else
            {
                UIController.ui.gameover.SetActive(true);
            }
            if (Configuration.isAdAvailable() && allowFS)
            {
                Configuration.SetTutorialAdOn();
                AdsManager.instance.RequestInterstitialVideo();
            }
        }

        callEvent((GameSubscriber s) => { s.gameOver(); });
        // Adds the seconds since the last start or stop to the total play time and restarts the
        // clock.
        AnalyticHelper.instance.playDuration += (float)(DateTime.Now - playTime).TotalSeconds;
        playTime = DateTime.Now;
    }

    void OnGame()
    {
        if (Mathf.Approximately(Time.timeScale, 1))
        {
            callEvent((GameSubscriber s) => { s.onGame(); });
        }
        GameInput();
    }
    void OffGame()
    {
        if (SuperpoweredSDK.instance.IsReady())
        {
            pos = Input.mousePosition;
            centerX = 0;
            callEvent((GameSubscriber s) => { s.offGame(); });
            
            if (Input.GetMouseButtonDown(0) && UIController.ui.gameui.activeSelf)
            {
                GameStart();
            }
        }
    }
    void GameInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A press fixes the drag origin: the pointer position and the ball's x at that moment.
            pos = Input.mousePosition;
            centerX = Ball.b.transCache.position.x;
            if (UIController.ui.pauseui.gameObject.activeSelf)
            {
                UIController.ui.pauseui.Resume();
            }
        }
        else if (Configuration.instance.isTutorial && Input.GetMouseButtonUp(0) && Mathf.Approximately(Time.timeScale, 1))
        {
            // In the tutorial, releasing while the ball is above block height pauses time and
            // music and shows the pause screen.
            if (Ball.b.transCache.position.y > Spawner.s.blockPosition.y)
            {
                SuperpoweredSDK.instance.SmoothStop(0.5f);
                pauseTime = SuperpoweredSDK.instance.GetPosition();
                Time.timeScale = 0;
                UIController.ui.pauseui.gameObject.SetActive(true);
            }
        }

        if (Mathf.Approximately(Time.timeScale, 1))
        {
            if (Input.GetMouseButton(0))
            {
                // A drag maps to an x relative to the press point. Example: FingerSpeed 10 and a
                // 540 px drag on a 1080 px screen aim 5 units right of centerX.
                destination = centerX + (Input.mousePosition.x - pos.x) * RemoteCfg.GetFloat(RemoteCfg.Key.FingerSpeed) / Screen.width;
            }
            // Each frame the ball closes timeScale/FingerSensitivity*bmp/100 of the gap to
            // destination, which keeps its last value after release.
            float deltaX = Ball.b.timeScale * (destination - Ball.b.transCache.position.x) / RemoteCfg.GetFloat(RemoteCfg.Key.FingerSensitivity);
            deltaX *= Spawner.s.bmp / 100f;
            Ball.b.transCache.position += Vector3.right * deltaX;
            // Rolls forward in step with speed and jump progress, and turns with the sideways
            // step.
            Ball.b.transCache.Rotate(Vector3.right * Ball.b.forwardSpeed * (Spawner.s.GetCurrentJumpTime(false) / Spawner.s.jumpTime) + Vector3.up * deltaX * 2);
        }
    }
}

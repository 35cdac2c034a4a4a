/*
 * Drives the player ball: it moves forward every frame, bounces each time it touches a block, and
 * its trail, light and glow grow stronger as the song plays. GameController calls EnableBall to
 * place it, RunBall to start it and DeactiveBall to hide it. Block contacts go through
 * OnTriggerEnter into Jump, which checks the timing, then sets the global Physics.gravity and the
 * upward velocity so the arc lands on schedule, and reports hits and perfect streaks to Spawner.
 * UpdateTimeScale ties the time scale to forward speed, jump time and audio speed. Bind must run
 * before UpTrailerEffect, because it fills the modules and key arrays that method writes.
 */
using UnityEngine;


public class Ball : MonoBehaviour
{
    [HideInInspector]
    public float timeScale = 1.0f;
    [HideInInspector]
    public float timeScaleRoot = 1.0f;
    private float maxRange = 2.2f;
    private float minRange = 1.6f;
    public MeshRenderer mr;
    public Rigidbody rb;
    public Light roundLight;
    public ParticleSystem brokenEffect;
    /// <summary>
    /// Single live instance, set in Awake; other classes reach the ball through it.
    /// </summary>
    public static Ball b;

    [HideInInspector]
    public int endlessMode = 0;
    [HideInInspector]
    public float vspeed;
    [HideInInspector]
    public float trustTime;
    [HideInInspector]
    public float forwardSpeed;
    [HideInInspector]
    public Vector3 ballPosition;
    [HideInInspector]
    public Transform transCache;
    private Quaternion ballRotation;
    private float speedUpTime;
    /// <summary>
    /// Streak counter: positive for consecutive perfect landings, negative for consecutive
    /// non-perfect ones.
    /// </summary>
    private int perfectCount = 0;
    private Vector3 playerPosition;
    private ParticleSystem.ColorOverLifetimeModule colorModule;
    private ParticleSystem.EmissionModule emiModule;
    private ParticleSystem.ShapeModule shapeModule;
    private ParticleSystem smokeParticleSystem;
    private ParticleSystem.MainModule smokeMainModule;
    private float beginTime;
    private Gradient trailGradient;
    private ParticleSystem.MinMaxGradient mmGradient;
    private GradientColorKey[] colorKeys;
    private GradientAlphaKey[] alphaKeys;
    /// <summary>
    /// Block the autoplay aims at next, dequeued from Spawner.s.blockQueue on each accepted jump.
    /// </summary>
    private Transform destinationObj;
    private float autoCurrentX;
    private float autoTime;
    private float autoCurTime;
    /// <summary>
    /// Awake runs before any Start, so Ball.b is set before other components use it; the ball stays
    /// hidden until EnableBall.
    /// </summary>
    void Awake()
    {
        b = this;
        mr.material = Util.GetBallMaterial(CoreData.GetSelectedBall());
        transCache = transform;
        ballRotation = transCache.localRotation;
        ballPosition = transCache.position;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Acts only while LIVE. A block contact counts as a landing only if Jump accepts it; a
    /// rejected contact changes neither score nor streak.
    /// </summary>
    public void OnTriggerEnter(Collider col)
    {
        if (GameController.controller.game == GameStatus.LIVE)
        {
            if (col.CompareTag("Block"))
            {
                if (Jump())
                {
                    // Snaps the ball onto the block's z, just below its start height, so the next
                    // arc starts from a fixed point.
                    transCache.position = Util.SetPositionYZ(transCache.position, ballPosition.y-0.2f, col.gameObject.transform.position.z);
                    Platform block = Spawner.s.GetBlockByName(col.transform.parent.parent.gameObject.name);
                    bool isPerfect = false;
                    if (Mathf.Abs(transCache.position.x - col.transform.position.x) <= RemoteCfg.GetFloat(RemoteCfg.Key.Block_PerfectSize))
                    {
                        isPerfect = true;
                    }
                    // A result that breaks the streak restarts it at 1 or -1; otherwise it grows
                    // away from zero. Example: 3 then a miss gives -1, and -2 then a miss gives
                    // -3.
                    if (!isPerfect)
                    {
                        if (perfectCount <= 0)
                        {
                            perfectCount -= 1;
                        }
                        else
                        {
                            perfectCount = -1;
                        }
                    }
                    else
                    {
                        if (perfectCount >= 0)
                        {
                            perfectCount += 1;
                        }
                        else
                        {
                            perfectCount = 1;
                        }
                    }

                    ++GameController.controller.score;
                    TopBar.instance.UpdateScore(GameController.controller.score);
                    Spawner.s.Hit(block, perfectCount);
                    // A long enough perfect streak makes Spawner change the block size; the count
                    // is not reset, so each further perfect triggers it again.
                    if(perfectCount >= RemoteCfg.GetInt(RemoteCfg.Key.Block_PerfectTrigger))
                    {
                        Spawner.s.ChangeBlockSize(perfectCount);
                        if (!Configuration.instance.isAutoPlay)
                        {
                            SoundManager.instance.PlayImpactExtend();
                        }
                    }
                    if(GameController.controller.perfectCountMax < perfectCount)
                    {
                        GameController.controller.perfectCountMax = perfectCount;
                    }
                    // Exact equality: only the landing on which the miss streak reaches
                    // Block_BadTrigger changes the block size, and the streak then restarts at 0.
                    if(perfectCount*-1 == RemoteCfg.GetInt(RemoteCfg.Key.Block_BadTrigger))
                    {
                        Spawner.s.ChangeBlockSize(perfectCount);
                        perfectCount = 0;
                    }
                }
            }
            else if (col.CompareTag("BlockClone"))
            {
                SoundManager.instance.PlayDiamond();
                brokenEffect.transform.position = transCache.position;
                brokenEffect.gameObject.SetActive(true);
                brokenEffect.Play();
                col.transform.parent.gameObject.SetActive(false);
            }
            else if (col.CompareTag("Road"))
            {
                if (rb.velocity.y < 0)
                {

                }
            }
        }
    }

    /// <summary>
    /// Fills the trail modules and key arrays once; the null check on smokeParticleSystem skips the
    /// work on later calls.
    /// </summary>
    void Bind()
    {
        if (smokeParticleSystem == null)
        {
            smokeParticleSystem = GameItems.instance.trailParticleSystem.transform.GetChild(0).GetComponent<ParticleSystem>();
            shapeModule = smokeParticleSystem.shape;
            smokeMainModule = smokeParticleSystem.main;
            trailGradient = CoreData.instance.ballGradient[CoreData.GetSelectedBall()];
            colorModule = GameItems.instance.trailParticleSystem.colorOverLifetime;
            emiModule = GameItems.instance.trailParticleSystem.emission;
            mmGradient = colorModule.color;
            colorKeys = trailGradient.colorKeys;
            alphaKeys = trailGradient.alphaKeys;
        }
    }

    /// <summary>
    /// Places the ball at its start pose at the given z, with gravity off and no velocity. On the
    /// first run (replayCount 0) it resets speed, speed-up and endless state and dims the trail; on
    /// a revival these are kept.
    /// </summary>
    public void EnableBall(float z)
    {
        Bind();
        ballPosition.z = z;
        transCache.localRotation = ballRotation;
        transCache.localPosition = ballPosition;
        if (GameController.controller.replayCount == 0)
        {
            UpdateTimeScale(1);
            speedUpTime = 0;
            timeScaleRoot = 1.0f;
            endlessMode = 0;

            UpTrailerEffect(0);
            emiModule.rateOverDistance = 0f;
        }
        roundLight.range = 0;
        rb.useGravity = false;
        rb.velocity = Vector3.zero;
        gameObject.SetActive(true);
        mr.material.SetColor("_EmissionColor", Color.black);
        GameItems.instance.trailParticleSystem.Stop();
        GameItems.instance.shadowBall.SetActive(true);
        GameItems.instance.shadowBall.transform.position = Util.SetPositionZ(GameItems.instance.shadowBall.transform.position, transCache.position.z);
    }
    /// <summary>
    /// Starts the run: resets the jump schedule and streak, turns gravity on and performs the first
    /// Jump from the current time.
    /// </summary>
    public void RunBall()
    {
        GameItems.instance.shadowBall.SetActive(false);
        GameItems.instance.trailParticleSystem.gameObject.SetActive(true);
        GameItems.instance.trailParticleSystem.transform.position = transCache.position;
        GameItems.instance.trailParticleSystem.Clear();
        GameItems.instance.trailParticleSystem.Play();
        trustTime = 0;
        perfectCount = 0;
        beginTime = Time.time;

        rb.useGravity = true;
        Jump();
    }

    public void DeactiveBall()
    {
        GameItems.instance.trailParticleSystem.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Restarts the jump schedule from now and makes the current time scale the new base, so
    /// GetTimeScale keeps rising from where it was; the trail goes to full strength.
    /// </summary>
    public void SetEndlessMode()
    {
        Spawner.s.PlayMusic(false);
        trustTime = 0;
        speedUpTime = 0;
        beginTime = Time.time;
        timeScaleRoot = timeScale;
        ++endlessMode;
        UpTrailerEffect(1);
    }
    /// <summary>
    /// Blends trail, light and glow from a faint white look at t 0 to the selected ball's full
    /// gradient at t 1. Example: t 0.5 gives emission rate 40, shape radius 0.155 and light range
    /// 1.9. Bind must have run first.
    /// </summary>
    public void UpTrailerEffect(float t)
    {
        emiModule.rateOverTime = Mathf.Lerp(30f, 50f, t);

        for (int i = 0; i < colorKeys.Length; ++i)
        {
            colorKeys[i].color = Color.Lerp(Color.white, trailGradient.colorKeys[i].color, t);
        }

        for (int i = 0; i < alphaKeys.Length; ++i)
        {
            // At t 0 each alpha is one fifteenth of the gradient's alpha.
            alphaKeys[i].alpha = Mathf.Lerp(trailGradient.alphaKeys[i].alpha / 15, trailGradient.alphaKeys[i].alpha, t);
        }

        mmGradient.gradient.colorKeys = colorKeys;
        mmGradient.gradient.alphaKeys = alphaKeys;
        colorModule.color = mmGradient;
        shapeModule.radius = Mathf.Lerp(0.01f, 0.3f, t);
        smokeMainModule.startLifetime = Mathf.Lerp(0.15f, 0.3f, t);
        roundLight.range = Mathf.Lerp(minRange, maxRange, t);
        roundLight.color = colorKeys[0].color;
        mr.material.SetColor("_EmissionColor", Color.Lerp(Color.black, trailGradient.colorKeys[colorKeys.Length - 1].color, t));
    }
    /// <summary>
    /// Advances along z at forwardSpeed. It is skipped once the game is DIE and whenever
    /// Time.timeScale is not 1.
    /// </summary>
    public void Update()
    {
        if (GameController.controller.game != GameStatus.DIE && Mathf.Approximately(Time.timeScale, 1))
        {
            playerPosition = transCache.position;
            playerPosition.z += forwardSpeed * Time.deltaTime;
            if(Configuration.instance.isAutoPlay)
            {
                // Autoplay eases x from the launch point to the target block's x along
                // defaultCurve over the jump time. While the mouse is held, the start point
                // follows the ball, so the ease resumes from there on release.
                if (!Input.GetMouseButton(0))
                {
                    if (destinationObj != null)
                    {
                        playerPosition.x = Configuration.instance.defaultCurve.Evaluate(autoCurTime / autoTime) * (destinationObj.position.x - autoCurrentX) + autoCurrentX;
                    }
                }
                else
                {
                    autoCurrentX = playerPosition.x;
                }
                autoCurTime += Time.deltaTime;
            }
            transCache.position = playerPosition;
            GameItems.instance.trailParticleSystem.transform.position = transCache.position;
        }
    }

    /// <summary>
    /// Schedules the next bounce and returns false when its timing is off. jumpTime is the
    /// Spawner's jump time divided by timeScale. trustTime holds the planned landing time, so
    /// flyTime is the part of it not yet elapsed. A flight is accepted only if it lasts 80% to 120%
    /// of jumpTime; otherwise the schedule step is undone and the jump note dropped.
    /// </summary>
    public bool Jump()
    {
        // With no notes left, audio stopped and the score past Block_Total, the game enters
        // endless mode before this jump is timed.
        if (RemoteFilesData.instance.noteDatas.Count == 0 && !SuperpoweredSDK.instance.IsPlaying()
            && GameController.controller.score > RemoteCfg.GetInt(RemoteCfg.Key.Block_Total))
        {
            SetEndlessMode();
        }
        if (endlessMode == 0)
        {
            // Example: a position a quarter of musicLength into the song gives t 0.25.
            UpTrailerEffect(SuperpoweredSDK.instance.GetPosition() / SuperpoweredSDK.instance.musicLength);
        }
        else
        {
            mr.material.SetColor("_EmissionColor", trailGradient.colorKeys[colorKeys.Length - 1].color);
        }
        if (speedUpTime > 0 || timeScale > 1)
        {
            UpdateTimeScale(GetTimeScale());
        }
        
        Vector3 v = rb.velocity;
        float jumpTime = Spawner.s.GetCurrentJumpTime(true) / timeScale;
        trustTime += jumpTime;
        float flyTime = trustTime - (Time.time - beginTime);
        if (flyTime < jumpTime * 0.8f)
        {
            trustTime -= jumpTime;
            Spawner.s.DecreaseJumpNote();
            return false;
        }
        else if (flyTime > jumpTime * 1.2f)
        {
            trustTime -= jumpTime;
            flyTime = flyTime / 2;
            Spawner.s.DecreaseJumpNote();
            return false;
        }
        Vector3 grav = Physics.gravity;
        if (RemoteFilesData.instance.noteDatas.Count > 0) // play music => fly higher to make it smoother
        {
            // In music mode the peak height grows with the square root of jump length and tempo,
            // capped at 1.3 times JumpHeight. Example: JumpHeight 1, jumpTime*timeScale 0.5 and
            // bmp 120 give 1.4*sqrt(0.6) ≈ 1.08.
            float jumpH = 1.4f * RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight) * Mathf.Sqrt(jumpTime * timeScale * Spawner.s.bmp / 100f);
            if (jumpH > RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight) * 1.3f)
            {
                jumpH = RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight) * 1.3f;
            }
            // For a symmetric arc of duration T and peak h, g = 8h/T². Example: h 2 and T 0.5 give
            // -64; the launch speed below is then 0.25*64 = 16, which peaks at 16²/(2*64) = 2.
            grav.y = -8 * jumpH / (flyTime * flyTime);
        }
        else
        {
            grav.y = -8 * RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight) / (flyTime * flyTime);
        }
        // Physics.gravity is global in Unity, so this acts on every rigidbody in the scene.
        Physics.gravity = grav;
        v.y = Mathf.Abs(-flyTime / 2 * Physics.gravity.y);
        rb.velocity = v;
        Spawner.s.savedMusicTime = SuperpoweredSDK.instance.GetPosition();
        // Sets up the autoplay ease toward the next queued block over this jump's duration.
        if(Configuration.instance.isAutoPlay)
        {
            autoCurrentX = transCache.position.x;
            destinationObj = Spawner.s.blockQueue.Dequeue();
            autoTime = jumpTime;
            autoCurTime = 0;
        }
        return true;
    }

    public float GetJumpTime()
    {
        return Spawner.s.jumpTime / timeScale;
    }

    /// <summary>
    /// Same relation as in Jump: the gravity that makes a flight of duration t peak at the given
    /// height.
    /// </summary>
    float GetGravity(float height, float t)
    {
        return -8 * height / (t * t);
    }

    /// <summary>
    /// Distance covered from rest in time t under g.
    /// </summary>
    float GetHeight(float g, float t)
    {
        return g * t * t / 2;
    }

    /// <summary>
    /// Applies one time scale to forward speed and audio speed together. In music mode the speed is
    /// BallSpeed*bmp/100 times the scale; otherwise it is one Block_Span per jump time, so each
    /// jump travels exactly one block gap.
    /// </summary>
    public void UpdateTimeScale(float scale)
    {
        timeScale = scale;
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            forwardSpeed = GetBalLSpeed() * timeScale;
        }
        else
        {
            forwardSpeed = RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span) / GetJumpTime();
        }
        SuperpoweredSDK.instance.SetSpeed(timeScale);
    }
    public float GetBalLSpeed()
    {
        return RemoteCfg.GetFloat(RemoteCfg.Key.BallSpeed) * Spawner.s.bmp/100;
    }

    /// <summary>
    /// Records the music time at which the speed-up ramp begins.
    /// </summary>
    public void UpSpeed()
    {
        speedUpTime = Spawner.s.GetMusicTime();
    }
    /// <summary>
    /// Time scale rises linearly from timeScaleRoot by UpSpeedMax-1 over one musicLength of music
    /// time. Example: root 1 and UpSpeedMax 1.5, half a musicLength after UpSpeed, give 1.25. If
    /// the music time is earlier than speedUpTime, the full increase applies at once.
    /// </summary>
    float GetTimeScale()
    {
        float t = Spawner.s.GetMusicTime() - speedUpTime;
        if (t >= 0)
        {
            return timeScaleRoot + t / SuperpoweredSDK.instance.musicLength * (RemoteCfg.GetFloat(RemoteCfg.Key.UpSpeedMax) - 1);
        }
        else
        {
            return timeScaleRoot + (RemoteCfg.GetFloat(RemoteCfg.Key.UpSpeedMax) - 1);
        }
    }
}

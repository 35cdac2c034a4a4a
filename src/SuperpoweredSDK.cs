/*
 * Wraps music playback for a Unity app on Android, sending each call either to a Unity AudioSource
 * or through JNI to a Java MusicPlay class. The choice is made on every call by reading
 * Configuration.instance.isSuperpowered. A single persistent instance is kept. Awake must run
 * InitInstance before any other member is used, since InitInstance sets up the Java class and the
 * AudioSource. Positions and lengths come back in seconds; the Java side is given and returns
 * milliseconds, and conversion happens at each call. Fades run as coroutines that drive SetVolume,
 * and they share one coroutine handle.
 */
using UnityEngine;
using System.Collections;


public class SuperpoweredSDK : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run, and kept across scene loads.
    /// </summary>
    public static SuperpoweredSDK instance;
    private float currentPosition;

    private AudioSource audioSource;

    //android static class
    private AndroidJavaClass unityPlayer;
    private AndroidJavaObject activity;
    private AndroidJavaObject context;
    private AndroidJavaClass musicPlay;

    private const float VOLUME = 1.0f;
    [HideInInspector] public float musicLength = 0;

    /// <summary>
    /// Cached level returned by GetVolume, so reading the volume never calls into the backend.
    /// </summary>
    private float currVolume = VOLUME;
    private bool isReady;

    public static int GetAndroiSDKInt()
    {
        // Reads android.os.Build.VERSION.SDK_INT; the using block disposes the Java class
        // reference afterwards.
        using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return version.GetStatic<int>("SDK_INT");
        }
    }

    public static bool CheckUsingAudioSource()
    {
        return false;
    }


    //singleton initial
    void Awake()
    {
        // A second copy, for example one from a reloaded scene, destroys its own GameObject so the
        // first instance stays the only one.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            InitInstance();
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }  
    }

    void InitInstance()
    {
        unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        musicPlay = new AndroidJavaClass("com.minonia.superpowered.MusicPlay");
        // The activity is handed over before InitAudio is called.
        musicPlay.CallStatic<string>("SetContext", activity);

        musicPlay.CallStatic<string>("InitAudio");
        gameObject.AddComponent<AudioSource>();

        // playOnAwake is turned off so a newly assigned clip does not start playing by itself.
        audioSource = gameObject.GetComponent<AudioSource>();
        audioSource.playOnAwake = false;
    }

    public void LoadMusic(string path, bool isPlayAfterLoad = false, bool isLoop = false)
    {
        // Readiness and length are reset before loading. On the AudioSource path, isReady stays
        // false until the coroutine finishes; on the Java path, readiness is read through IsReady.
        isReady = false;
        musicLength = 0;
        if (!Configuration.instance.isSuperpowered)
        {
            audioSource.loop = isLoop;
            StartCoroutine(AudioClipLoadMusic(path));
        }
        else
        {
            musicPlay.CallStatic<string>("onSuperpoweredLoadMusic", path, isPlayAfterLoad, isLoop);
        }
    }

    public void RemoveMusic(string path){}

    private void SetReady(string ready)
    {
        // Only the exact string "1" marks the track as ready; null or any other text clears the
        // flag.
        if(ready =="1")
        {
            isReady = true;
        }
        else
        {
            isReady = false;
        }
    }

    public float[] GetBPM(string path)
    {

        string bpm = musicPlay.CallStatic<string>("onSuperpoweredGetBPM", path);
        return ParseBPM(bpm);
    }


    public string AndroidSdCardPath()
    {
        return musicPlay.CallStatic<string>("onSuperpoweredSDCardDir");
    }

    public string GetDeviceCountry()
    {
        return musicPlay.CallStatic<string>("GetDeviceCountry");
    }

    /// <summary>
    /// Expects "bpm|offsetMs" and returns {bpm, firstBeat in seconds}. For "120|500": barTime is
    /// 0.5, firstBeat is 0.5 + 0.835*0.5 = 0.9175, which is over 0.5 and wraps to 0.4175. Null or
    /// empty input gives {100, 0}.
    /// </summary>
    public float[] ParseBPM(string bpmStr)
    {
        float bpm = 100;
        float firstBeat = 0;
        if (!string.IsNullOrEmpty(bpmStr))
        {
            try
            {
                string[] bpmAndTime = bpmStr.Split('|');
                bpm = float.Parse(bpmAndTime[0]);

                float barTime = 60f / bpm;
                firstBeat = float.Parse(bpmAndTime[1]) / 1000f + 0.835f * barTime;
                if(firstBeat > barTime)
                {
                    firstBeat %= barTime;
                }
            }
            catch
            {

            }
        }
        return new float[] { bpm, firstBeat };
    }

    public void PlayMusic()
    {
        if (!Configuration.instance.isSuperpowered)
        {
            audioSource.Play();
        }
        else
        {
            musicPlay.CallStatic<string>("onSuperpoweredPlay");
        }
    }


    public void PauseMusic()
    {
        if (!Configuration.instance.isSuperpowered)
        {
            audioSource.Pause();
        }
        else
        {
            musicPlay.CallStatic<string>("onSuperpoweredPause");
        }
    }

    public void SetSpeed(float speed)
    {
        if (!Configuration.instance.isSuperpowered)
        {
            // The 3x cap applies only to AudioSource pitch; the Java side receives the speed
            // unchanged.
            if (speed > 3f)
            {
                speed = 3f;
            }
            audioSource.pitch = speed;
        }
        else
        {
            musicPlay.CallStatic<string>("onSuperpoweredSetSpeed", speed);
        }
    }
    public void UpdateMusicLength()
    {
        if (!Configuration.instance.isSuperpowered)
        {
            // Requires a clip to be assigned already, which happens only after AudioClipLoadMusic
            // succeeds.
            musicLength = audioSource.clip.length;            
        }
        else
        {
            // The Java side reports an int in milliseconds, for example 180000 becomes 180
            // seconds.
            musicLength = musicPlay.CallStatic<int>("onSuperpoweredGetCurrentLength")/1000f;
        }
    }

    public void SetPosition(float position, bool andStop = false)
    {
        if (!Configuration.instance.isSuperpowered)
        {
            // On the AudioSource path, seeking also resumes playback unless andStop is set.
            audioSource.time = position;
            if (andStop)
            {
                audioSource.Pause();
            }
            else
            {
                audioSource.Play();
            }
        }
        else
        {
            // Seconds are converted to milliseconds here, for example 2.5 becomes 2500.
            musicPlay.CallStatic<string>("onSuperpoweredSetPosition", position * 1000, andStop, false);
        }
    }
    public float GetPosition()
    {
        float position = 0;
        if (!Configuration.instance.isSuperpowered)
        {
            position = audioSource.time;
        }
        else
        {
            position = musicPlay.CallStatic<float>("onSuperpoweredGetPosition")/1000f;
        }
        return position;
    }

    public float GetVolume()
    {
        return currVolume;
    }

    public void SetVolume(float volume)
    {
        if (!Configuration.instance.isSuperpowered)
        {
            audioSource.volume = volume;
        }
        else
        {
            musicPlay.CallStatic<string>("onSuperpoweredSetVolume", volume);
        }
        // The cache is updated on both paths so fades can read back the level they set.
        currVolume = volume;
    }

    public bool IsPlaying()
    {
        if (!Configuration.instance.isSuperpowered)
        {
            return audioSource.isPlaying;
        }
        else
        {
            return musicPlay.CallStatic<bool>("onSuperpoweredIsPlaying");
        }
    }

    public bool IsReady()
    {
        if (!Configuration.instance.isSuperpowered)
        {
            return isReady;
        }
        else
        {
            int state = musicPlay.CallStatic<int>("onSuperpoweredLoadMusicResult");
            // A Java load state of 0 or 2 counts as ready; IsFinished accepts only 2.
            return state == 0 || state == 2;
        }
    }


    public bool IsFinished()
    {
        if (!Configuration.instance.isSuperpowered)
        {
            // On the AudioSource path this returns the same load flag as IsReady.
            return isReady;
        }
        else
        {
            return musicPlay.CallStatic<int>("onSuperpoweredLoadMusicResult") == 2;
        }
    }



    /// <summary>
    /// Shared by SmoothStop and SmoothPlay, so starting either fade stops the one already running.
    /// </summary>
    private Coroutine coroutine = null;
    public void SmoothStop(float sec)
    {
        if(coroutine !=  null)
        {
            StopCoroutine(coroutine);
        }
        coroutine = StartCoroutine(_SmoothStop(sec));
    }

    public void SmoothPlay(float sec)
    {
        if(coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        coroutine = StartCoroutine(_SmoothPlay(sec));
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Java playback is paused before the app goes to the background and resumed after it
        // returns, but only once the game has loaded.
        if (Configuration.instance.gameloaded && Configuration.instance.isSuperpowered)
        {
            if(pauseStatus)
            {
                musicPlay.CallStatic<string>("onSuperpoweredPause");
                musicPlay.CallStatic<string>("onSuperpoweredBackground");
            }
            else
            {
                musicPlay.CallStatic<string>("onSuperpoweredForeground");
                musicPlay.CallStatic<string>("onSuperpoweredPlay");
            }
        }
    }

    void OnApplicationQuit()
    {
        if (Configuration.instance.isSuperpowered)
        {
            musicPlay.CallStatic<string>("onSuperpoweredDestroy");
        }
    }

    IEnumerator AudioClipLoadMusic(string path)
    {
        path = "file://" + path;
        WWW www = new WWW(path);
        yield return www;
        if (www.error != null)
        {
            isReady = false;
        }
        else
        {
            AudioClip ac = www.GetAudioClip();
            // The clip is accepted only if its data is fully loaded; otherwise isReady stays
            // false.
            if (ac.loadState == AudioDataLoadState.Loaded)
            {
                audioSource.clip = ac;
                isReady = true;
            }
            else
            {
                isReady = false;
            }            
        }
        www.Dispose();
    }


    IEnumerator _SmoothStop(float timer)
    {
        float orignial = GetVolume();
        float destination = 0.0f;
        if (timer > 0.0f)
        {
            float t = 0f;
            // The step size is fixed from the first frame's unscaled delta. With a 1 s timer and a
            // 0.016 s frame, the fade takes about 63 frames, whatever later frame times are; the
            // unscaled time means timeScale has no effect.
            float delta = Time.unscaledDeltaTime / timer;
            while (t < 1.0f)
            {
                t += delta;
                SetVolume(Mathf.Lerp(orignial, destination, t));
                yield return null;
            }
        }
        PauseMusic();
        SetVolume(destination);
        // The output is left at 0, but the cache is put back to the pre-fade level so a later
        // SmoothPlay fades back up to it.
        currVolume = orignial;
        // Rewinds to the start without playing.
        instance.SetPosition(0, true);
    }

    IEnumerator _SmoothPlay(float timer)
    {
        PlayMusic();
        float orignial = 0.0f;
        // The target is the cached level, which _SmoothStop restores after it fades out.
        float destination = GetVolume();
        // A zero timer or zero target skips the fade and sets the volume at once.
        if (timer > 0.0f && destination > 0.0f)
        {
            float t = 0f;
            float delta = Time.unscaledDeltaTime / timer;
            while (t < 1.0f)
            {
                t += delta;
                SetVolume(Mathf.Lerp(orignial, destination, t));
                yield return null;
            }
        }
        SetVolume(destination);
    }



    public static string GetStreamingPath()
    {
        string path = Application.streamingAssetsPath + "/";

        // Returns the jar:file URL of the assets folder inside the Android package, not the
        // streamingAssetsPath value.
        path = "jar:file://" + Application.dataPath + "!/assets/";

        return path;
    }


    public static string GetPersistentPath()
    {
        // Adds a trailing slash so callers can append file names directly.
        string path = Application.persistentDataPath + "/";
        path = Application.persistentDataPath + "/";

        return path;
    }
}

/*
 * Plays short sound effects through an Android SoundPool, using a MediaPlayer only to read each
 * clip's length. Load registers a clip by name with its SoundPool id and duration. Play starts it
 * on a numbered channel and records the stream id and the seconds it has left. Update counts those
 * seconds down each frame, and IsPlaying reports whether a channel's estimate has reached zero.
 * All state is static and is created in Awake by the first instance, so every static call needs
 * that object to have awoken first.
 */
using UnityEngine;

public class AudioPlayer : MonoBehaviour {

	private struct AudioPlayerData
	{
		public int id;
		public float time;
		public bool flag;
	}

	private static AudioPlayer instance;
	/// <summary>
	/// Maps a clip name to its SoundPool id and length; filled only by Load.
	/// </summary>
	private static System.Collections.Generic.Dictionary<string, AudioPlayerData> dictionary;

    public int numChannels = 4;

    private static AudioPlayerData[] streams;       // array length numChannels

	private static AndroidJavaObject androidSoundPool;
	private static AndroidJavaObject androidMediaPlayer;
	private static bool paused;

    public bool sound = true;

    public static bool GetSound()
    {
        return instance.sound;
    }

    public static void SetSound(bool sound)
    {
        instance.sound = sound;
    }

    private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			Initialize();
		}
	}

	private void Initialize()
	{
        dictionary = new System.Collections.Generic.Dictionary<string, AudioPlayerData>();
		
		// Channel numbers passed to Play, Stop and IsPlaying must lie in 0..numChannels-1.
		streams = new AudioPlayerData[numChannels];

        // Init android media player and sound pool
        //==================================================
            int maxStreams = numChannels;
            int streamType = 3;
            int srcQuality = 0;

            androidSoundPool = new AndroidJavaObject("android.media.SoundPool", maxStreams, streamType, srcQuality);
            androidMediaPlayer = new AndroidJavaObject("android.media.MediaPlayer");
        //==================================================       
    }


    private void Destroy()
    {
        if (androidMediaPlayer != null)
        {
            androidMediaPlayer.Call("release");
            androidMediaPlayer.Dispose();
            androidMediaPlayer = null;
        }

        if (androidSoundPool != null)
        {
            androidSoundPool.Call("release");
            androidSoundPool.Dispose();
            androidSoundPool = null;
        }

        streams = null;

        dictionary = null;
    }

	private void Update()
	{
		// While sound is off or the pool is paused, timers freeze rather than count down.
		if(!instance.sound || paused) return;
		
		float deltaTime = Time.deltaTime;
		
		if(deltaTime == 0f) return;
		
		for(int i = 0; i < instance.numChannels; i++)
		{
			if(streams[i].id != 0)
			{
				streams[i].time -= deltaTime;
				
				// Clamping to exactly 0 is what makes IsPlaying report false. Looping streams hold
				// infinity and never reach zero.
				if(streams[i].time < 0f)
				{
					streams[i].time = 0f;
				}
			}
		}
	}

    public static void Load(string name)
    {  
        // Names already in the dictionary are skipped, so loading the same clip twice is harmless.
        if (androidSoundPool != null && androidMediaPlayer != null && !dictionary.ContainsKey(name))
        {
            // Opens "<name>.mp3" from the APK assets through the current Unity activity.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var assetManager = activity.Call<AndroidJavaObject>("getAssets"))
            using (var fd = assetManager.Call<AndroidJavaObject>("openFd", name + ".mp3"))
            {
               
                // Get length
                //=======================================================
                float length = 1.0f;
                long startOffset = fd.Call<long>("getStartOffset");
                long fileLength = fd.Call<long>("getLength");

                using (var afd = fd.Call<AndroidJavaObject>("getFileDescriptor"))
                {
                    // The MediaPlayer is reset and prepared here only to read the duration; for
                    // example, 1500 ms becomes 1.5 seconds.
                    androidMediaPlayer.Call("reset");
                    androidMediaPlayer.Call("setDataSource", afd, startOffset, fileLength);
                    androidMediaPlayer.Call("prepare");

                    int duration = androidMediaPlayer.Call<int>("getDuration");
                    length = duration / 1000.0f;
                }
                //=======================================================

                // Load sound to android sound pool
                //=======================================================
                int priority = 1;
                // SoundPool returns 0 when loading fails, so only non-zero ids are stored.
                int id = androidSoundPool.Call<int>("load", fd, priority);
                //=======================================================

                if (id != 0)
                {
                    AudioPlayerData data = new AudioPlayerData();

                    data.id = id;
                    data.time = length;
                    data.flag = true;

                    dictionary.Add(name, data);
                }
            }
        }
    }

    public static void Play(int channel, string name, float volume = 1.0f, bool loop = false)
    {       
        if (androidSoundPool != null)
        {
            // Stopping first means each channel holds at most one stream, and a new Play replaces
            // the old one.
            Stop(channel);

            AudioPlayerData sound;

            if (Configuration.instance.SoundIsOn() && dictionary.TryGetValue(name, out sound) && sound.flag)
            {
                int streamId = 0;
                // SoundPool treats -1 as looping forever, and 0 as playing once.
                int repeat = loop ? -1 : 0;
                float playbackRate = 1.0f;

                int id = androidSoundPool.Call<int>("play", sound.id, volume, volume, streamId, repeat, playbackRate);

                if (id != 0)
                {
                    streams[channel].id = id;
                    streams[channel].time = loop ? float.PositiveInfinity : sound.time;
                }
            }
        }
    }

	public static void Stop(int channel)
	{
		if(androidSoundPool != null && streams[channel].id != 0)
		{
			androidSoundPool.Call("stop", streams[channel].id);

			streams[channel].id = 0;
			streams[channel].time = 0f;
		}
	}

    public static bool IsPlaying(int channel)
    {
        // Based on the countdown estimate, not on a query to SoundPool.
        if (androidSoundPool != null && streams[channel].time != 0f)
        {
            return true;
        }
        return false;
    }


    // Standard
    //===============================================
    public static void Pause()
	{
		// The paused flag keeps repeated Pause calls from pausing the pool twice.
		if(androidSoundPool != null && !paused)
		{
			paused = true;
			androidSoundPool.Call("autoPause");
		}
	}
	
	public static void Resume()
	{
		if(androidSoundPool != null && paused)
		{
			paused = false;
			
			// If sound was switched off while paused, the streams are stopped on every channel
			// instead of resumed.
			if(instance.sound)
			{
				androidSoundPool.Call("autoResume");
			}
			else
			{
				// Stop all
				for(int i = 0; i < instance.numChannels; i++)
				{
					Stop(i);
				}
			}
		}
	}
    //===============================================
}

// Stand-in for the Superpowered music player device (Java class com.minonia.superpowered.MusicPlay): plays a song on the engine's clock; a file loads at once, an http(s) URL in the background.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace com.minonia.superpowered
{
    public class MusicPlay
    {
        const int LOADED = 0;
        const int FAILED = 1;
        const int FINISHED = 2;
        const int NOT_LOADED = -1;

        static int loadResult = NOT_LOADED;
        static float lengthMs;
        static float positionMs;
        static float clock;
        static float speed = 1f;
        static float volume = 1f;
        static bool playing;
        static bool looping;
        static bool background;
        static bool playOnLoad;
        static WWW download;

        public static void SetContext(object activity)
        {
        }

        public static void InitAudio()
        {
            loadResult = NOT_LOADED;
            download = null;
            playing = false;
            background = false;
            speed = 1f;
            volume = 1f;
        }

        public static void onSuperpoweredLoadMusic(string path, bool playAfterLoad, bool loop)
        {
            positionMs = 0;
            looping = loop;
            clock = Time.unscaledTime;
            playOnLoad = playAfterLoad;
            download = null;
            if (path.StartsWith("http://") || path.StartsWith("https://"))
            {
                // A URL loads in the background, as the WWW stand-in does; Advance takes the length from its bytes once they are in.
                download = new WWW(path);
                lengthMs = 0;
                loadResult = NOT_LOADED;
                playing = false;
                return;
            }
            if (path.StartsWith("file://")) path = Path.Combine(Application.dataPath, path.Substring(7));
            Loaded(AudioClip.FileLength(path));
        }

        static void Loaded(float seconds)
        {
            lengthMs = seconds * 1000f;
            loadResult = lengthMs > 0 ? LOADED : FAILED;
            playing = playOnLoad && loadResult == LOADED;
        }

        public static int onSuperpoweredLoadMusicResult()
        {
            Advance();
            return loadResult;
        }

        public static void onSuperpoweredPlay()
        {
            Advance();
            playing = loadResult == LOADED;
        }

        public static void onSuperpoweredPause()
        {
            Advance();
            playing = false;
        }

        public static void onSuperpoweredSetSpeed(float value)
        {
            Advance();
            speed = value;
        }

        public static int onSuperpoweredGetCurrentLength()
        {
            return (int)lengthMs;
        }

        public static void onSuperpoweredSetPosition(float ms, bool andStop, bool synchronous)
        {
            Advance();
            positionMs = Mathf.Clamp(ms, 0, lengthMs);
            if (loadResult == FINISHED && positionMs < lengthMs)
            {
                loadResult = LOADED;
            }
            if (andStop)
            {
                playing = false;
            }
        }

        public static float onSuperpoweredGetPosition()
        {
            Advance();
            return positionMs;
        }

        public static void onSuperpoweredSetVolume(float value)
        {
            volume = value;
        }

        public static bool onSuperpoweredIsPlaying()
        {
            Advance();
            return playing;
        }

        public static string onSuperpoweredGetBPM(string path)
        {
            return null;
        }

        public static string onSuperpoweredSDCardDir()
        {
            return Environment.GetEnvironmentVariable("GAME_STORAGE");
        }

        public static string GetDeviceCountry()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        public static void onSuperpoweredBackground()
        {
            Advance();
            background = true;
        }

        public static void onSuperpoweredForeground()
        {
            Advance();
            background = false;
        }

        public static void onSuperpoweredDestroy()
        {
            InitAudio();
        }

        static void Advance()
        {
            float now = Time.unscaledTime;
            if (playing && !background)
            {
                positionMs += (now - clock) * 1000f * speed;
                if (positionMs >= lengthMs && looping && lengthMs > 0)
                {
                    positionMs %= lengthMs;
                }
                else if (positionMs >= lengthMs)
                {
                    positionMs = lengthMs;
                    playing = false;
                    loadResult = FINISHED;
                }
            }
            clock = now;
            if (download != null && download.isDone)
            {
                Loaded(download.GetAudioClip().length);
                download = null;
            }
        }
    }
}

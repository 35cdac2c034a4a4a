// Stand-in for Android's android.media.SoundPool: keeps the loaded sounds and the streams playing them, and prints each sound it plays.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace android.media
{
    public class SoundPool
    {
        private List<string> sounds = new List<string>();
        private List<int> streams = new List<int>();
        private int maxStreams;
        private int lastStreamID;
        private bool paused;

        public SoundPool(int maxStreams, int streamType, int srcQuality)
        {
            this.maxStreams = maxStreams;
        }

        public int load(android.content.res.AssetFileDescriptor afd, int priority)
        {
            sounds.Add(Path.GetFileName(afd.getFileDescriptor().path));
            return sounds.Count;
        }

        /// <summary>
        /// Nothing sounds: volumes, priority, loop and rate are ignored and the sound's file name
        /// is only logged, where Android's SoundPool plays it.
        /// </summary>
        public int play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            if (streams.Count == maxStreams)
            {
                streams.RemoveAt(0);
            }
            lastStreamID++;
            streams.Add(lastStreamID);
            Debug.Log("SoundPool play " + sounds[soundID - 1]);
            return lastStreamID;
        }

        public void stop(int streamID)
        {
            streams.Remove(streamID);
        }

        public void autoPause()
        {
            paused = true;
        }

        public void autoResume()
        {
            paused = false;
        }

        public void release()
        {
            sounds.Clear();
            streams.Clear();
        }
    }
}

// Stand-in for Android's android.media.MediaPlayer, used only to read a sound file's duration.
using UnityEngine;

namespace android.media
{
    public class MediaPlayer
    {
        private string path;
        private int duration;

        public void reset()
        {
            path = null;
            duration = 0;
        }

        /// <summary>
        /// Offset and length are ignored and the whole file is used; Android's MediaPlayer reads
        /// only that range.
        /// </summary>
        public void setDataSource(java.io.FileDescriptor fd, long offset, long length)
        {
            path = fd.path;
        }

        public void prepare()
        {
            duration = (int)(AudioClip.FileLength(path) * 1000);
        }

        public int getDuration()
        {
            return duration;
        }

        public void release()
        {
            reset();
        }
    }
}

// Stand-in for Unity's Android activity (com.unity3d.player.UnityPlayer.currentActivity) and the asset files it opens from StreamingAssets.
using System.IO;
using UnityEngine;

namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static android.app.Activity currentActivity = new android.app.Activity();
    }
}

namespace android.app
{
    public class Activity
    {
        public android.content.res.AssetManager getAssets()
        {
            return new android.content.res.AssetManager();
        }
    }
}

namespace android.content.res
{
    public class AssetManager
    {
        public AssetFileDescriptor openFd(string fileName)
        {
            return new AssetFileDescriptor(new java.io.FileDescriptor(Application.streamingAssetsPath + "/" + fileName));
        }
    }

    public class AssetFileDescriptor
    {
        private java.io.FileDescriptor fd;

        public AssetFileDescriptor(java.io.FileDescriptor fd)
        {
            this.fd = fd;
        }

        /// <summary>
        /// Always 0, as each asset is a separate file here; on Android it is the asset's offset
        /// within the APK.
        /// </summary>
        public long getStartOffset()
        {
            return 0;
        }

        public long getLength()
        {
            return new FileInfo(fd.path).Length;
        }

        public java.io.FileDescriptor getFileDescriptor()
        {
            return fd;
        }
    }
}

namespace java.io
{
    public class FileDescriptor
    {
        public readonly string path;

        public FileDescriptor(string path)
        {
            this.path = path;
        }
    }
}

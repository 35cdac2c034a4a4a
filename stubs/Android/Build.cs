// Stand-in for Android's android.os.Build$VERSION (the device's API level).
namespace android.os
{
    public class Build
    {
        public class VERSION
        {
            public static int SDK_INT = 28;
        }
    }
}

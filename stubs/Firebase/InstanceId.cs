// Stand-in for the Firebase Instance ID SDK: a device token made once and kept in the data folder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase.InstanceId
{
    public class FirebaseInstanceId
    {
        static FirebaseInstanceId instance;

        public static FirebaseInstanceId DefaultInstance
        {
            get
            {
                if (instance == null)
                    instance = new FirebaseInstanceId();
                return instance;
            }
        }

        public async Task<string> GetTokenAsync()
        {
            string path = Path.Combine(UnityEngine.Application.persistentDataPath, "firebase-instance-id");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(path);
        }
    }
}

// Stand-in for the Firebase Authentication SDK: signs in the Facebook stand-in's user from its access token and keeps it in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Facebook.Unity;

namespace Firebase.Auth
{
    public class Credential
    {
        internal readonly string accessToken;

        internal Credential(string accessToken)
        {
            this.accessToken = accessToken;
        }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken)
        {
            return new Credential(accessToken);
        }
    }

    public class FirebaseUser
    {
        internal FirebaseUser(string userId, string displayName)
        {
            UserId = userId;
            DisplayName = displayName;
        }

        public string UserId { get; private set; }

        public string DisplayName { get; private set; }
    }

    public class FirebaseAuth
    {
        static FirebaseAuth instance;

        public static FirebaseAuth DefaultInstance
        {
            get
            {
                if (instance == null)
                    instance = new FirebaseAuth();
                return instance;
            }
        }

        public event EventHandler StateChanged;

        static string SavedPath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "firebase-auth-user"); } }

        // Kept in the data folder across starts, as the SDK keeps it on the device.
        public FirebaseUser CurrentUser
        {
            get
            {
                if (!File.Exists(SavedPath))
                    return null;
                string[] saved = File.ReadAllLines(SavedPath);
                return new FirebaseUser(saved[0], saved[1]);
            }
        }

        public async Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            Dictionary<string, object> user = FacebookData.User();
            if (credential == null || credential.accessToken != user["token"].ToString())
                throw new ArgumentException("The Facebook access token is not valid.");
            // The same Facebook user always gets the same user id.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("facebook:" + user["id"]));
            // The id is the first 28 lowercase hex characters of the hash, not an id handed out by
            // a server.
            File.WriteAllLines(SavedPath, new[] { Convert.ToHexString(hash).Substring(0, 28).ToLowerInvariant(), user["name"].ToString() });
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
            return CurrentUser;
        }
    }
}

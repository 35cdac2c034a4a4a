/*
 * Starts Firebase as a single object kept across scenes. It first checks the platform dependencies
 * and tries to repair them if needed. On success, InitializeFirebase takes the database root,
 * attaches authentication and messaging handlers, and asks RemoteCfg to load the remote config. On
 * failure, it marks the status FAILED and calls RemoteCfg.instance.EndLoad(), so the remote config
 * load is ended either way. The static firebaseStatus tells other code whether Firebase came up.
 */
using Firebase.Auth;
using Firebase.Database;
using System;
using UnityEngine;

using Firebase.Messaging;




// dependecies Authentication, Real-time Database, Remote Confog, Cloud Messaging, Analytics
public class FirebaseSDK : MonoBehaviour
{
    public enum FirebaseStatus { INIT, READY, FAILED};
    public static FirebaseStatus firebaseStatus = FirebaseStatus.INIT;

    //Database  https://firebase.google.com/docs/unity/setup?authuser=0
    public DatabaseReference db;

    //Authentification https://firebase.google.com/docs/unity/setup?authuser=0
    public FirebaseAuth auth;

    public static FirebaseSDK instance = null;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
            Destroy(gameObject);
    }

    void Start()
    {
        Firebase.DependencyStatus dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
        if (dependencyStatus != Firebase.DependencyStatus.Available)
        {
            // The continuation is given no scheduler, so it may run off Unity's main thread.
            Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
            {
                dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
                if (dependencyStatus == Firebase.DependencyStatus.Available)
                    InitializeFirebase();
                else
                {
                    firebaseStatus = FirebaseStatus.FAILED;
                    RemoteCfg.instance.EndLoad();
                }
            });
        }
        else
        {
            InitializeFirebase();
        }
    }

    protected virtual void InitializeFirebase()
    {
        // Status is set to READY before the calls below, so SetUpAuthentication takes its READY
        // branch. An exception in any of them resets the status to FAILED.
        firebaseStatus = FirebaseStatus.READY;
        try
        {
            db = FirebaseDatabase.DefaultInstance.RootReference;
            SetUpAuthentication();
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
            RemoteCfg.instance.LoadRemoteConfig();
        }
        catch(Exception)
        {
            auth = null;
            firebaseStatus = FirebaseStatus.FAILED;
            RemoteCfg.instance.EndLoad();
        }
    }

    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        // Passes each new messaging token to AppsFlyer as its uninstall-tracking token.
        AppsFlyer.updateServerUninstallToken(token.Token);
    }


    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        // Reports each received notification to analytics by its message id.
        AnalyticHelper.FireNotifications(e.Message.MessageId);
    }


    private void AuthStateChanged(object sender, System.EventArgs eventArgs)
    {
        CoreUser.instance.AuthStateChanged();
    }

    public void SetUpAuthentication()
    {
        if (firebaseStatus == FirebaseStatus.READY)
        {
            auth = FirebaseAuth.DefaultInstance;
            auth.StateChanged += AuthStateChanged;
        }
        else if (firebaseStatus == FirebaseStatus.FAILED)
        {
            // In the FAILED state, tries to repair the dependencies again and runs the full
            // initialization if they become available.
            Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
            {
                if (Firebase.FirebaseApp.CheckDependencies() == Firebase.DependencyStatus.Available)
                    InitializeFirebase();
            });
        }
    }
}

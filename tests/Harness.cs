using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as a fresh launch would and drives it with the start program's typed commands.
static class Harness
{
    public static string Data;

    // A new device: an empty data folder, the engine wiped, the game started at Init (prepare runs before the start).
    public static void Launch(Action<string> prepare = null)
    {
        Data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Data);
        Environment.SetEnvironmentVariable("GAME_DATA", Data);
        Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", null);
        Engine.Reset();
        RemoteCfg.loaded = false;
        FirebaseSDK.firebaseStatus = FirebaseSDK.FirebaseStatus.INIT;
        AnalyticHelper.queueData.Clear();
        UnityEngine.Purchasing.StandardPurchasingModule.paid = false;
        prepare?.Invoke(Data);
        Program.Start();
    }

    // Launches and waits for the home screen.
    public static void Home(Action<string> prepare = null)
    {
        Launch(prepare);
        Until(() => Engine.sceneName == "Home" && HomeManager.instance != null);
        Engine.Frame(Program.FrameTime);
    }

    public static string Do(string command)
    {
        return Program.Execute(command);
    }

    public static void Until(Func<bool> condition, float seconds = 20)
    {
        for (int frame = 0; !condition(); frame++)
        {
            if (frame > seconds / Program.FrameTime) throw new TimeoutException("condition not met in " + seconds + " s of game time");
            Engine.Frame(Program.FrameTime);
        }
    }

    // What the game prints while the action runs.
    public static string Output(Action action)
    {
        TextWriter console = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(console); }
        return writer.ToString();
    }
}

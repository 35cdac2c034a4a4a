using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as a fresh launch would and drives it with the start program's typed commands.
static class Harness
{
    public static string Data;

    // This run's temp folder: a device's folder in it goes when the next device starts, the rest when the run ends.
    public static readonly string Temp = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    static Harness()
    {
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => { if (Directory.Exists(Temp)) Directory.Delete(Temp, true); };
    }

    // A new device: an empty data folder, the engine wiped, the game started at Init (prepare runs before the start).
    public static void Launch(Action<string> prepare = null)
    {
        string previous = Data;
        Data = Path.Combine(Temp, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Data);
        Environment.SetEnvironmentVariable("GAME_DATA", Data);
        Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", null);
        Engine.Reset();
        RemoteCfg.loaded = false;
        FirebaseSDK.firebaseStatus = FirebaseSDK.FirebaseStatus.INIT;
        AnalyticHelper.queueData.Clear();
        UnityEngine.Purchasing.StandardPurchasingModule.paid = false;
        prepare?.Invoke(Data);
        if (previous != null) Directory.Delete(previous, true);
        Program.Start();
    }

    // Launches and waits for the home screen.
    public static void Home(Action<string> prepare = null)
    {
        Launch(prepare);
        Until(() => Engine.sceneName == "Home" && HomeManager.instance != null);
        Engine.Frame(Program.FrameTime);
    }

    // The same device started again: its files copied to the new launch's folder, then prepare.
    public static void Restart(Action<string> prepare = null)
    {
        string device = Data;
        Home(d =>
        {
            foreach (string f in Directory.GetFiles(device)) File.Copy(f, Path.Combine(d, Path.GetFileName(f)));
            prepare?.Invoke(d);
        });
    }

    // A prepare step that saves these PlayerPrefs on the new device: int and string entries as JSON members, e.g. "\"diamonds\": 5".
    public static Action<string> Prefs(string ints, string strings = "")
    {
        return data => File.WriteAllText(Path.Combine(data, "playerprefs.json"), "{\"int\": {" + ints + "}, \"string\": {" + strings + "}}");
    }

    // Plays Song0 from Home with the finger held still until the run ends on the game-over screen,
    // or on the continue screen (any score earns it); then lifts the finger.
    public static void PlaySong0UntilTheRunEnds(bool continueScreen = false)
    {
        if (continueScreen) RemoteCfg.instance.RemoteDict[RemoteCfg.Key.Reborn_MinScore] = 0;
        Do("click Canvas/Home/SongList/ScrollView/Content/Song0/Play");
        Until(() => Engine.sceneName == "Theme0");
        Do("down 360 600");
        Until(() => (continueScreen ? UIController.ui.continueui : UIController.ui.gameover).activeSelf);
        Do("up");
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

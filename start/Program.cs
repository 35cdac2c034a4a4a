// The engine's part of the game: registers the scene and prefab builders, loads "Init" and runs the frame loop by typed commands read from standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// At 60 frames a second, "wait 1.5" runs Math.Round(1.5 / (1/60)) = 90 frames.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    // The commands that run frames; none runs between pause and resume, as on a phone in the background.
    static readonly string[] RunFrames = { "frames", "wait", "down", "move", "up", "tap", "click", "pick" };
    static bool paused;

    public static void Main(string[] args)
    {
        // Invariant culture makes float.Parse read "0.5" the same on any machine and makes printed
        // positions use dots.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Start();
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Execute(line));
        }
        if (!Engine.quitRequested) Engine.Quit();
    }

    public static void Start()
    {
        // Resetting paused lets Start run again from a clean state.
        paused = false;
        // The builders are registered before "Init" loads, so the scene can build and load them.
        Scenes.Register();
        Prefabs.Register();
        Engine.LoadScene("Init");
    }

    // Runs one typed command and returns what it shows.
    public static string Execute(string line)
    {
        // Runs of spaces collapse: "  tap  3 4 " becomes tap, 3 and 4.
        string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return string.Empty;
        if (paused && RunFrames.Contains(w[0])) return "paused: no frames run until resume";
        try
        {
            switch (w[0])
            {
                case "frames": Engine.Frames(int.Parse(w[1]), FrameTime); return "ok";
                case "wait": Engine.Frames((int)Math.Round(float.Parse(w[1]) / FrameTime), FrameTime); return "ok";
                case "down": Input.Press(float.Parse(w[1]), float.Parse(w[2])); Engine.Frame(FrameTime); return "ok";
                case "move": Input.Move(float.Parse(w[1]), float.Parse(w[2])); Engine.Frame(FrameTime); return "ok";
                case "up": Input.Release(); Engine.Frame(FrameTime); return "ok";
                // A tap is a down frame and then an up frame, and it returns only the result of
                // the up.
                case "tap": Execute("down " + w[1] + " " + w[2]); return Execute("up");
                case "click": return Click(Rest(w, 1));
                // The last word is the value and every word before it is the path, so paths may
                // hold spaces. For example, "pick Canvas/My Drop 2" picks 2 at "Canvas/My Drop".
                case "pick": return Pick(Rest(w, 1, w.Length - 1), int.Parse(w[w.Length - 1]));
                case "screen": return Screen();
                case "tree": return Tree();
                case "pause": paused = true; Engine.SendToAll("OnApplicationPause", true); return "paused";
                case "resume": paused = false; Engine.SendToAll("OnApplicationPause", false); return "resumed";
                case "quit": Engine.Quit(); return "bye";
                default: return "unknown command: " + w[0];
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            return "usage: frames N | wait SECONDS | down X Y | move X Y | up | tap X Y | click PATH | pick PATH N | screen | tree | pause | resume | quit";
        }
    }

    static string Rest(string[] w, int from, int to = -1)
    {
        // Joins the words from index from up to, but not including, to, which defaults to the end.
        return string.Join(" ", w.Skip(from).Take((to < 0 ? w.Length : to) - from));
    }

    // A path from the scene root; "Name[i]" picks the i-th of the children that share that name.
    public static GameObject Find(string path)
    {
        Transform current = null;
        foreach (string part in path.Split('/'))
        {
            // "Text[2]" gives name Text and index 2, the third child named Text. If the bracket
            // does not parse as a number, or sits at position 0, the whole part is the name and
            // index stays 0.
            int index = 0, open = part.LastIndexOf('[');
            string name = part;
            if (open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index)) name = part.Substring(0, open);
            // The first part is matched against the scene roots, and each later part against the
            // current object's children, inactive ones included.
            var candidates = current == null ? Engine.Roots.Select(r => r.transform) : current.Cast<Transform>();
            current = candidates.Where(t => t.name == name).Skip(index).FirstOrDefault();
            if (current == null) return null;
        }
        return current.gameObject;
    }

    static string Click(string path)
    {
        GameObject go = Find(path);
        // Only objects active in the hierarchy can be clicked.
        if (go == null || !go.activeInHierarchy) return "no active object " + path;
        Button button = go.GetComponent<Button>();
        if (button == null) return "no button at " + path;
        // The click runs inside Engine.Run through Safely, and then one frame advances so its
        // effects show.
        Engine.Run(() => Safely(button.onClick.Invoke));
        Engine.Frame(FrameTime);
        return "clicked " + path;
    }

    static string Pick(string path, int value)
    {
        GameObject go = Find(path);
        Dropdown dropdown = go != null && go.activeInHierarchy ? go.GetComponent<Dropdown>() : null;
        if (dropdown == null) return "no active dropdown at " + path;
        Engine.Run(() => Safely(() => dropdown.value = value));
        Engine.Frame(FrameTime);
        // The value is read back after the frame rather than echoed from the request.
        return "picked " + dropdown.value + " at " + path;
    }

    // Like Unity, an exception in a button's handler is logged and the game goes on.
    static void Safely(Action action)
    {
        try { action(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    static string Screen()
    {
        var sb = new StringBuilder("scene " + Engine.sceneName);
        foreach (GameObject root in Engine.Roots) Visit(root.transform, root.name, (t, path) =>
        {
            Text text = t.GetComponent<Text>();
            TextMesh mesh = t.GetComponent<TextMesh>();
            // A Text counts only while enabled, and a TextMesh counts regardless.
            string value = text != null && text.enabled ? text.text : mesh != null ? mesh.text : null;
            // Newlines are escaped so each object stays on one output line.
            if (!string.IsNullOrEmpty(value)) sb.Append("\n").Append(path).Append(": ").Append(value.Replace("\n", "\\n"));
        });
        return sb.ToString();
    }

    static string Tree()
    {
        var sb = new StringBuilder("scene " + Engine.sceneName);
        foreach (GameObject root in Engine.Roots) Visit(root.transform, root.name, (t, path) =>
        {
            string kinds = string.Join(",", t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
            sb.Append("\n").Append(path).Append(" ").Append(t.position).Append(kinds.Length > 0 ? " [" + kinds + "]" : string.Empty);
        });
        return sb.ToString();
    }

    static void Visit(Transform t, string path, Action<Transform, string> action)
    {
        // An inactive object is skipped with its whole subtree, so only active objects are listed.
        if (!t.gameObject.activeSelf) return;
        action(t, path);
        var seen = new System.Collections.Generic.Dictionary<string, int>();
        foreach (Transform child in t)
        {
            int index;
            // The count is updated before the recursive call, so inactive children are counted
            // too. The first child named X is "X" and the second "X[1]", matching how Find indexes
            // its children.
            seen[child.name] = index = seen.TryGetValue(child.name, out index) ? index + 1 : 0;
            Visit(child, path + "/" + child.name + (index > 0 ? "[" + index + "]" : string.Empty), action);
        }
    }
}

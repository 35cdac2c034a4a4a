// Stand-in for the Unity player loop: scene objects, Awake/OnEnable/Start/Update/OnDisable/OnDestroy messages found by reflection, coroutines, physics, deferred Destroy and scene loads, and a main-thread scheduler for task continuations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static string pendingScene;
        internal static int loading;
        internal static int buildingAsset;
        internal static readonly MainThreadScheduler scheduler = new MainThreadScheduler();
        static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();

        public static readonly List<Exception> exceptions = new List<Exception>();
        public static bool quitRequested;
        public static string sceneName;

        public static IEnumerable<GameObject> Roots { get { return roots.Where(r => !r.destroyed).ToArray(); } }

        internal static void AddRoot(GameObject go)
        {
            if (!go.isAsset && !roots.Contains(go)) roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }

        // Runs an action on the main thread: task continuations started inside it run on later frames, like Unity's main loop.
        public static void Run(Action action)
        {
            if (TaskScheduler.Current == scheduler) { action(); return; }
            var task = new Task(action);
            task.RunSynchronously(scheduler);
            if (task.IsFaulted) throw task.Exception.InnerException;
        }

        public static void LoadScene(string name)
        {
            Run(() => LoadSceneNow(name));
        }

        public static GameObject BuildAsset(Func<GameObject> builder)
        {
            buildingAsset++;
            loading++;
            try
            {
                GameObject prefab = builder();
                Cloner.FillDefaults(prefab);
                return prefab;
            }
            finally { loading--; buildingAsset--; }
        }

        public static void Frame(float dt = 1f / 60f)
        {
            // While a WWW download is in progress a frame takes its time in real time, as on a device.
            if (WWW.downloads > 0) Thread.Sleep(TimeSpan.FromSeconds(dt));
            Run(() =>
            {
                Time.Advance(dt);
                List<Behaviour> behaviours = LiveBehaviours();
                foreach (Behaviour b in behaviours)
                {
                    if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
                    {
                        b.started = true;
                        Send(b, "Start");
                    }
                }
                // The passes written in this frame body send only Start and Update, while Unity's
                // loop also calls FixedUpdate and LateUpdate each frame.
                foreach (Behaviour b in behaviours)
                {
                    if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "Update");
                }
                foreach (Behaviour b in behaviours)
                {
                    if (!(b is MonoBehaviour mb) || !mb.isActiveAndEnabled) continue;
                    foreach (Coroutine co in mb.coroutines.ToArray())
                    {
                        if (!co.done && co.Ready()) co.Step();
                    }
                }
                foreach (Component c in LiveComponents<Component>()) c.EngineUpdate(dt);
                // Physics advances once per frame by that frame's deltaTime, while Unity steps
                // physics on a fixed timestep, zero or more times per frame.
                Physics.Step(Time.deltaTime, LiveComponents<Collider>(), LiveComponents<Rigidbody>());
                Input.EndFrame();
                FlushDestroy();
                if (pendingScene != null)
                {
                    string name = pendingScene;
                    pendingScene = null;
                    LoadSceneNow(name);
                }
                scheduler.RunPending();
            });
        }

        public static void Frames(int count, float dt = 1f / 60f)
        {
            for (int i = 0; i < count && !quitRequested; i++) Frame(dt);
        }

        public static void SendToAll(string message, params object[] args)
        {
            Run(() =>
            {
                foreach (Behaviour b in LiveBehaviours())
                {
                    if (b.awoken) Send(b, message, args);
                }
            });
        }

        public static void Quit()
        {
            SendToAll("OnApplicationQuit");
            quitRequested = true;
        }

        // Wipes the whole world (tests start each case from nothing, as a fresh launch would).
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray()) DestroyNow(root);
            roots.Clear();
            pendingDestroy.Clear();
            pendingScene = null;
            exceptions.Clear();
            quitRequested = false;
            sceneName = null;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            PlayerPrefs.Reload();
            Resources.Clear();
            Random.Reset();
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        static void LoadSceneNow(string name)
        {
            foreach (GameObject root in roots.ToArray())
            {
                if (!root.dontDestroy) DestroyNow(root);
            }
            Action builder;
            // An unknown scene name throws here, after the old roots are already destroyed, while
            // Unity logs an error and keeps the current scene.
            if (!SceneManager.builders.TryGetValue(name, out builder)) throw new ArgumentException("Scene '" + name + "' is not in the build");
            sceneName = name;
            int before = roots.Count;
            loading++;
            try { builder(); }
            finally { loading--; }
            GameObject[] built = roots.Skip(before).ToArray();
            foreach (GameObject root in built) Cloner.FillDefaults(root);
            foreach (GameObject root in built)
            {
                if (!root.destroyed) Activate(root);
            }
            FlushDestroy();
        }

        static List<Behaviour> LiveBehaviours() { return LiveComponents<Behaviour>(); }

        internal static List<T> LiveComponents<T>() where T : Component
        {
            var list = new List<T>();
            foreach (GameObject root in roots.ToArray()) Collect(root.transform, list);
            return list;
        }

        static void Collect<T>(Transform t, List<T> list) where T : Component
        {
            if (!t.gameObject.activeSelf || t.destroyed) return;
            foreach (Component c in t.gameObject.components.ToArray())
            {
                if (c is T tc && !c.destroyed) list.Add(tc);
            }
            foreach (Transform child in t.children.ToArray()) Collect(child, list);
        }

        static void Subtree(GameObject go, List<Behaviour> list, bool activeOnly)
        {
            if (activeOnly && !go.activeSelf) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && !b.destroyed) list.Add(b);
            }
            foreach (Transform child in go.transform.children.ToArray()) Subtree(child.gameObject, list, activeOnly);
        }

        internal static void Activate(GameObject go)
        {
            if (loading > 0 || !go.activeInHierarchy) return;
            var list = new List<Behaviour>();
            Subtree(go, list, true);
            foreach (Behaviour b in list)
            {
                if (!b.destroyed && b.gameObject.activeInHierarchy) Awaken(b);
            }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b)) return;
            bool starting = !b.awoken;
            if (starting)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) SendEnable(b);
            // Like Unity, an object that starts gets OnApplicationPause(false) after Awake (not one that Awake destroyed).
            if (starting && !pendingDestroy.Contains(b) && !pendingDestroy.Contains(b.gameObject)) Send(b, "OnApplicationPause", false);
        }

        internal static void SendEnable(Behaviour b)
        {
            if (b.enableSent) return;
            b.enableSent = true;
            Send(b, "OnEnable");
        }

        internal static void SendDisable(Behaviour b)
        {
            if (!b.enableSent) return;
            b.enableSent = false;
            // Disabling a behaviour stops its coroutines here, and Frame also skips coroutines of
            // disabled behaviours; in Unity, setting enabled to false leaves coroutines running,
            // and only deactivating the object or destroying the behaviour stops them.
            if (b is MonoBehaviour mb) mb.StopAllCoroutines();
            Send(b, "OnDisable");
        }

        internal static void Deactivate(GameObject go)
        {
            var list = new List<Behaviour>();
            Subtree(go, list, false);
            foreach (Behaviour b in list) SendDisable(b);
        }

        internal static void Destroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var list = new List<Behaviour>();
                Subtree(go, list, false);
                foreach (Behaviour b in list) SendDisable(b);
                foreach (Behaviour b in list)
                {
                    if (b.awoken) Send(b, "OnDestroy");
                }
                if (go.transform.parentField != null) go.transform.parentField.children.Remove(go.transform);
                roots.Remove(go);
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    SendDisable(b);
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        internal static void Send(Behaviour b, string message, params object[] args)
        {
            if (!(b is MonoBehaviour)) return;
            MethodInfo m = FindMessage(b.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                object result = m.Invoke(b, args);
                if (result is System.Collections.IEnumerator routine) ((MonoBehaviour)b).StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            MethodInfo found;
            if (messageCache.TryGetValue((type, name, argCount), out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
                if (found != null) break;
            }
            messageCache[(type, name, argCount)] = found;
            return found;
        }

        internal sealed class MainThreadScheduler : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();

            protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) { return TryExecuteTask(task); }
            protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }

            public void RunPending()
            {
                while (true)
                {
                    Task next;
                    lock (queue)
                    {
                        if (queue.Count == 0) return;
                        next = queue.Dequeue();
                    }
                    TryExecuteTask(next);
                    if (next.IsFaulted) Debug.LogException(next.Exception.InnerException);
                }
            }
        }
    }
}

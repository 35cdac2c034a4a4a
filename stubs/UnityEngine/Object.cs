// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, coroutines): plain, with Unity's own semantics where the game relies on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game.Tests")]

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// Only the name is returned here. Unity's ToString adds the type in parentheses after the
        /// name, so a "Cube" GameObject prints as "Cube (UnityEngine.GameObject)" there.
        /// </summary>
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null, true); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Anything that is neither a GameObject, a Component nor a Material comes back as null
            // in this stub. Unity can clone any Object it is given.
            if (source == null) return original is Material m ? new Material(m) as T : null;
            var map = new Dictionary<object, object>();
            GameObject clone = Cloner.CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            Engine.AddRoot(clone);
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays, false);
            else clone.transform.localPosition = source.transform.position;
            Engine.Activate(clone);
            return (T)map[original];
        }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        /// <summary>
        /// The delay t is ignored, so the object is destroyed at once. Unity waits t seconds before
        /// destroying it.
        /// </summary>
        public static void Destroy(Object obj, float t) { Engine.Destroy(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of whatever target is passed gets marked. Unity only honours this for a
            // root GameObject, or a component on one, and otherwise just logs a warning.
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeField = true;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool dontDestroy;
        [NonSerialized] Transform transformField;

        public string tag = "Untagged";
        public int layer;

        internal GameObject(string name, bool register)
        {
            this.name = name;
            isAsset = Engine.buildingAsset > 0;
            transformField = new Transform();
            Attach(transformField);
            if (register) Engine.AddRoot(this);
        }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return transformField; } }
        public bool activeSelf { get { return activeField; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeField || destroyed) return false;
                Transform p = transformField.parent;
                return p == null ? !isAsset : p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Any string is compared as it stands. Unity logs an error when the tag has not been
        /// defined in its tag list.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (activeField == value) return;
            bool was = activeInHierarchy;
            activeField = value;
            if (!was && activeInHierarchy) Engine.Activate(this);
            else if (was && !activeInHierarchy) Engine.Deactivate(this);
        }

        internal void Attach(Component c)
        {
            c.gameObjectField = this;
            components.Add(c);
        }

        internal void ReplaceTransform(Transform t)
        {
            Transform old = transformField;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            t.parentField = old.parentField;
            t.children.AddRange(old.children);
            foreach (Transform child in t.children) child.parentField = t;
            if (old.parentField != null) old.parentField.children[old.parentField.children.IndexOf(old)] = t;
            components[components.IndexOf(old)] = t;
            t.gameObjectField = this;
            transformField = t;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (transformField.GetType() != type) ReplaceTransform((Transform)Activator.CreateInstance(type, true));
                return transformField;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy && Engine.loading == 0) Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            // Inactive children are searched as well in this stub. Unity's
            // GetComponentInChildren<T>() skips inactive GameObjects unless it is asked to include
            // them.
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transformField.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;

        public GameObject gameObject { get { return gameObjectField; } }
        public Transform transform { get { return gameObjectField.transform; } }
        public string tag { get { return gameObjectField.tag; } set { gameObjectField.tag = value; } }
        public override string name { get { return gameObjectField.name; } set { gameObjectField.name = value; } }
        public bool CompareTag(string t) { return gameObjectField.tag == t; }
        public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectField.GetComponent(type); }
        public T GetComponentInChildren<T>() { return gameObjectField.GetComponentInChildren<T>(); }
        public T[] GetComponents<T>() { return gameObjectField.GetComponents<T>(); }

        internal virtual void EngineUpdate(float unscaledDeltaTime) { }
    }

    public class Behaviour : Component
    {
        bool enabledField = true;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enableSent;
        [NonSerialized] internal bool started;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (value && awoken && gameObject.activeInHierarchy) Engine.SendEnable(this);
                else if (!value) Engine.SendDisable(this);
            }
        }

        public bool isActiveAndEnabled { get { return enabledField && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.root == routine) StopCoroutine(co);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines) co.done = true;
            coroutines.Clear();
        }

        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time >= resumeTime;
                case Coroutine c: return c.done;
                case CustomYieldInstruction c: return !c.keepWaiting;
                default: return true;
            }
        }

        internal void Step()
        {
            while (!done)
            {
                if (stack.Count == 0) { Finish(); return; }
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (!moved) { stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitingOn = current;
                if (current is WaitForSeconds w) resumeTime = Time.time + w.seconds;
                return;
            }
        }

        void Finish()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }
}

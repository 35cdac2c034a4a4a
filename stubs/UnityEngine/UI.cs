// Stand-in for Unity UI and events: Text, Image, Button.onClick, Dropdown and CanvasRenderer as plain data holders (nothing is drawn); UnityEvents keep persistent calls (target and method) that clones re-point, and runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class CanvasRenderer
    {
        /// <summary>
        /// Does nothing in this stub; in Unity it sets the alpha the canvas element is drawn with.
        /// </summary>
        public void SetAlpha(float value) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // A call set up in the scene: the method of a target object, with fixed arguments (or the event's own argument when none).
        protected class PersistentCall
        {
            public Object target;
            public string method;
            public object[] args;
        }

        protected List<PersistentCall> persistent = new List<PersistentCall>();

        public void AddPersistentListener(Object target, string method, params object[] args)
        {
            persistent.Add(new PersistentCall { target = target, method = method, args = args });
        }

        internal UnityEventBase CloneFor(Dictionary<object, object> map)
        {
            var clone = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (PersistentCall call in persistent)
            {
                object target;
                clone.persistent.Add(new PersistentCall { target = map.TryGetValue(call.target, out target) ? (Object)target : call.target, method = call.method, args = call.args });
            }
            return clone;
        }

        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach (PersistentCall call in persistent.ToArray())
            {
                if (call.target == null) continue;
                object[] args = call.args.Length > 0 ? call.args : dynamicArgs;
                MethodInfo m = null;
                for (Type t = call.target.GetType(); t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == call.method && x.GetParameters().Length == args.Length);
                }
                if (m == null) throw new MissingMethodException(call.target.GetType().Name, call.method);
                try { m.Invoke(call.target, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        UnityAction listeners;
        public void AddListener(UnityAction call) { listeners += call; }
        public void RemoveListener(UnityAction call) { listeners -= call; }
        public void RemoveAllListeners() { listeners = null; }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            if (listeners != null) listeners();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        UnityAction<T0> listeners;
        public void AddListener(UnityAction<T0> call) { listeners += call; }
        public void RemoveListener(UnityAction<T0> call) { listeners -= call; }
        public void RemoveAllListeners() { listeners = null; }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            if (listeners != null) listeners(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        [NonSerialized] CanvasRenderer rendererField;

        public CanvasRenderer canvasRenderer { get { return rendererField ?? (rendererField = new CanvasRenderer()); } }
        /// <summary>
        /// Passes the target alpha straight on and ignores duration and ignoreTimeScale, while
        /// Unity fades to it over the duration.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public bool shown;
        int valueField;

        // Like Unity, setting the value from script notifies the listeners when it changes.
        public int value
        {
            get { return valueField; }
            set
            {
                value = Math.Max(0, Math.Min(value, options.Count - 1));
                if (valueField == value) return;
                valueField = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            valueField = 0;
        }

        public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); }
        /// <summary>
        /// Only sets the flag here; in Unity it opens the dropdown's option list.
        /// </summary>
        public void Show() { shown = true; }
    }
}

// The scene and prefab builders' tools: objects, UI elements and buttons wired to a component method, as a Unity scene file would hold them.
using UnityEngine;
using UnityEngine.UI;

static class Build
{
    /// <summary>
    /// Parents with worldPositionStays false, so the new object keeps its own default local
    /// position, rotation and scale under the parent instead of being adjusted to hold a world
    /// pose.
    /// </summary>
    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    public static GameObject Obj(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = Obj(name, parent);
        go.transform.localPosition = localPosition;
        return go;
    }

    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Obj(name, parent, active).AddComponent<T>();
    }

    /// <summary>
    /// Adding a RectTransform replaces the object's plain Transform in Unity, which is why callers
    /// elsewhere may cast the transform of a UI object to RectTransform.
    /// </summary>
    public static GameObject UI(string name, Transform parent = null, bool active = true)
    {
        GameObject go = Obj(name, parent, active);
        go.AddComponent<RectTransform>();
        return go;
    }

    public static Text Label(string name, Transform parent, string text = "", bool active = true)
    {
        Text t = UI(name, parent, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    public static Text Localized(string name, Transform parent, string key)
    {
        Text t = Label(name, parent);
        // The label starts with the empty text Label gives it, and only the key is set here.
        t.gameObject.AddComponent<LocalizedText>().key = key;
        return t;
    }

    public static Image Img(string name, Transform parent, bool active = true)
    {
        return UI(name, parent, active).AddComponent<Image>();
    }

    // A button whose click calls the target's method, with fixed arguments.
    public static Button Btn(string name, Transform parent, Object target, string method, params object[] args)
    {
        Button b = UI(name, parent).AddComponent<Button>();
        // The Image gives the button a graphic, and builders that need the button's Image read it
        // back with GetComponent<Image>().
        b.gameObject.AddComponent<Image>();
        // A null target leaves the click unwired, so callers can attach a runtime listener or a
        // later persistent one instead.
        if (target != null) b.onClick.AddPersistentListener(target, method, args);
        return b;
    }

    // A button that opens a popup that nothing else opens.
    public static Button PopupBtn(string name, Transform parent, string popup)
    {
        return Btn(name, parent, null, null).Also(b => b.onClick.AddListener(() => Util.ShowPopUp(popup)));
    }

    /// <summary>
    /// Runs the action on the value and hands the same value back, so an object can be set up
    /// inside one builder expression.
    /// </summary>
    public static T Also<T>(this T value, System.Action<T> action)
    {
        action(value);
        return value;
    }

    /// <summary>
    /// The collider is a trigger unless the caller passes false.
    /// </summary>
    public static BoxCollider Box(GameObject go, Vector3 size, bool trigger = true)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }
}

// Prefab builders for the names the game loads with Resources.Load: the three platform kinds (the popups are in Popups.cs).
using UnityEngine;
using static Build;

static partial class Prefabs
{
    /// <summary>
    /// Each name maps to a factory lambda rather than an object, so every load builds a fresh
    /// instance. Platform7 turns on the stroke parts and PlatformNew the neon parts.
    /// </summary>
    public static void Register()
    {
        Resources.prefabs["Platform/Platform"] = () => Platform(false, false);
        Resources.prefabs["Platform/Platform7"] = () => Platform(true, false);
        Resources.prefabs["Platform/PlatformNew"] = () => Platform(false, true);
        RegisterPopups();
    }

    // A tile: Container/Square (the trigger the ball lands on) with its effects, and Container/Text for the markers.
    static GameObject Platform(bool stroke, bool neon)
    {
        GameObject root = Obj("Platform");
        // global:: is needed because this class's Platform method hides the Platform type name.
        global::Platform platform = root.AddComponent<global::Platform>();
        // The curve dips from 0 to -1 at the midpoint and returns to 0. curve_moving rises
        // straight from -1 to 1.
        platform.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, -1), new Keyframe(1, 0));
        platform.curve_moving = new AnimationCurve(new Keyframe(0, -1), new Keyframe(1, 1));
        GameObject container = Obj("Container", root.transform);
        GameObject square = Obj("Square", container.transform);
        square.tag = "Block";
        // With Square scaled 2x1x2, the unit box collider covers 2x1x2 in the parent's space.
        square.transform.localScale = new Vector3(2, 1, 2);
        Box(square, Vector3.one);
        square.AddComponent<MeshRenderer>();
        Obj("PS", square.transform, false).AddComponent<ParticleSystem>().gameObject.AddComponent<ParticleSystemRenderer>();
        Add<Animator>("Perfect", square.transform);
        GameObject shadow = Obj("HitShadow", square.transform, false);
        shadow.AddComponent<SpriteRenderer>();
        shadow.AddComponent<HitShadowAnim>();
        Add<SpriteRenderer>("TOP-FIRE", square.transform, false);
        if (stroke)
        {
            GameObject obj = Obj("Obj", square.transform);
            Add<MeshRenderer>("Stroke", obj.transform);
            Add<MeshRenderer>("Color", obj.transform);
        }
        if (neon)
        {
            Add<SpriteRenderer>("TOP1", square.transform);
            Add<SpriteRenderer>("TOP2", square.transform, false);
        }
        // The Text child starts inactive, and LineBreak is given the TextMesh on the same object.
        GameObject text = Obj("Text", container.transform, false);
        text.AddComponent<MeshRenderer>();
        text.AddComponent<LineBreak>().text = text.AddComponent<TextMesh>();
        return root;
    }
}

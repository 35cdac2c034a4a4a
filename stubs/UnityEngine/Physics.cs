// Stand-in for Unity physics: rigidbodies move by velocity and gravity; box and sphere colliders are overlap-tested as boxes and send Enter/Exit messages (trigger or collision) to both objects where one has a Rigidbody.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            gravity = new Vector3(0, -9.81f, 0);
            touching.Clear();
        }

        internal static void Step(float dt, List<Collider> colliders, List<Rigidbody> bodies)
        {
            if (dt <= 0) return;
            foreach (Rigidbody rb in bodies)
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.transform.position += rb.velocity * dt;
            }
            colliders.RemoveAll(c => !c.enabled);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody, rbB = b.attachedRigidbody;
                    if (ra == null && rbB == null || ra == rbB) continue;
                    if (Overlap(a, b)) now.Add((a, b));
                }
            }
            foreach (var pair in now)
            {
                if (!touching.Contains(pair)) Contact(pair.Item1, pair.Item2, true);
            }
            foreach (var pair in touching)
            {
                if (!now.Contains(pair) && pair.Item1 && pair.Item2 && pair.Item1.gameObject.activeInHierarchy && pair.Item2.gameObject.activeInHierarchy)
                {
                    Contact(pair.Item1, pair.Item2, false);
                }
            }
            touching = now;
        }

        static void Contact(Collider a, Collider b, bool enter)
        {
            if (a.isTrigger || b.isTrigger)
            {
                string message = enter ? "OnTriggerEnter" : "OnTriggerExit";
                SendTo(a.gameObject, message, b);
                SendTo(b.gameObject, message, a);
            }
            else if (enter)
            {
                // Solid contacts only ever send OnCollisionEnter here. Unity also sends
                // OnCollisionExit, plus Stay messages for both triggers and collisions, and none
                // of these reach scripts in this stub.
                SendTo(a.gameObject, "OnCollisionEnter", new Collision(b));
                SendTo(b.gameObject, "OnCollisionEnter", new Collision(a));
            }
        }

        static void SendTo(GameObject go, string message, object arg)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                // Disabled scripts get no message here. Unity delivers trigger messages to
                // disabled MonoBehaviours as well.
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled) Engine.Send(mb, message, arg);
            }
        }

        static bool Overlap(Collider a, Collider b)
        {
            Vector3 ca = a.WorldCenter, cb = b.WorldCenter, ha = a.HalfExtents, hb = b.HalfExtents;
            return Math.Abs(ca.x - cb.x) < ha.x + hb.x && Math.Abs(ca.y - cb.y) < ha.y + hb.y && Math.Abs(ca.z - cb.z) < ha.z + hb.z;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public Vector3 center;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal Vector3 WorldCenter { get { return transform.position + Vector3.Scale(center, transform.lossyScale); } }
        internal abstract Vector3 HalfExtents { get; }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 HalfExtents { get { return Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f; } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Vector3 HalfExtents
        {
            get
            {
                Vector3 s = Abs(transform.lossyScale);
                return Vector3.one * radius * Math.Max(s.x, Math.Max(s.y, s.z));
            }
        }
    }

    public class Collision
    {
        public Collider collider { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        internal Collision(Collider other) { collider = other; }
    }
}

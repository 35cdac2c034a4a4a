// Stand-in for Unity's Instantiate: clones a whole tree, a new instance of each component with its serialized fields copied and references into the tree re-pointed at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly object Skip = new object();

        internal static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneObject(source, map, pairs);
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
            return clone;
        }

        static GameObject CloneObject(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var clone = new GameObject(source.name, false);
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.activeField = source.activeField;
            map[source] = clone;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component copy;
                if (c is Transform) copy = clone.AddComponent(c.GetType());
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    clone.Attach(copy);
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.children)
            {
                if (child.destroyed) continue;
                GameObject childClone = CloneObject(child.gameObject, map, pairs);
                childClone.transform.parentField = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engine = IsEngine(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object value = Copy(f.GetValue(from), f.FieldType, map, engine);
                    if (value != Skip) f.SetValue(to, value);
                }
            }
        }

        // Like Unity's deserialization of a scene or prefab: serialized fields left null become empty strings, lists, arrays and [Serializable] objects.
        internal static void FillDefaults(GameObject go)
        {
            foreach (Component c in go.components)
            {
                if (!IsEngine(c.GetType())) FillFields(c, 0);
            }
            foreach (Transform child in go.transform.children) FillDefaults(child.gameObject);
        }

        static void FillFields(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && !IsEngine(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, string.Empty);
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (depth < 7 && ft.IsClass && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null && (ft.Namespace == null || !ft.Namespace.StartsWith("System")))
                    {
                        // Reached only while depth < 7, so nested [Serializable] objects are
                        // created down to seven levels (depth 0 to 6) below the component, while
                        // Unity's serializer stops at ten.
                        object value = Activator.CreateInstance(ft);
                        if (!IsEngine(ft)) FillFields(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }

        static bool IsEngine(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        static object Copy(object value, Type type, Dictionary<object, object> map, bool engine)
        {
            if (value == null) return null;
            if (value is Object o)
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (value is UnityEventBase ev) return ev.CloneFor(map);
            Type vt = value.GetType();
            if (vt.IsPrimitive || vt.IsEnum || value is string) return value;
            if (vt.IsArray)
            {
                var source = (Array)value;
                Type element = vt.GetElementType();
                var array = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object item = Copy(source.GetValue(i), element, map, engine);
                    if (item == Skip) return Skip;
                    array.SetValue(item, i);
                }
                return array;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = vt.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value)
                {
                    object copy = Copy(item, element, map, engine);
                    if (copy == Skip) return Skip;
                    list.Add(copy);
                }
                return list;
            }
            if (IsEngine(vt)) return engine || vt.IsValueType || vt.IsSerializable ? value : Skip;
            if (!vt.IsSerializable || typeof(Delegate).IsAssignableFrom(vt) || vt.Namespace != null && vt.Namespace.StartsWith("System")) return engine ? value : Skip;
            object clone = Activator.CreateInstance(vt, true);
            CopyFields(value, clone, map);
            return clone;
        }
    }
}

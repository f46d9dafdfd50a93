// Stand-in for the Unity engine: Object, the base of everything the engine owns, with Unity's
// "destroyed objects compare equal to null", Destroy at the end of the frame and Instantiate as a
// deep copy of a GameObject tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string m_Name;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        /// <summary>
        /// Two distinct destroyed objects are not equal here, unlike Unity's Equals, which treats
        /// any two destroyed objects as equal, just as its == does.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }

        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.SceneComponents().Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Anything other than a GameObject or a Component, such as a ScriptableObject, throws
            // here, while Unity's Instantiate clones any Object.
            if (source == null) throw new ArgumentException("Instantiate takes a GameObject or a Component");
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            else Engine.AddRoot(copy);
            Engine.Created(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0], true);
            copy.activeSelfField = source.activeSelfField;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.AttachTo(copy.transform);
            }
            return copy;
        }

        static readonly Assembly stubAssembly = typeof(Object).Assembly;

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool serialized = t.Assembly == stubAssembly || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)));
                    if (serialized) f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        // Copies a serialized value: references into the copied tree are re-pointed to the copy,
        // lists, arrays and [Serializable] classes are copied, listeners follow their targets.
        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case string _: return value;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Delegate d: return RemapDelegate(d, map);
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in l) list.Add(CopyValue(item, map));
                    return list;
            }
            Type type = value.GetType();
            // A field whose type is in a System namespace and is not a list or array, such as a
            // Dictionary, is returned unchanged, so the copy shares the original's instance; Unity
            // does not serialize such fields and leaves the copy with its own field initializer
            // values.
            if (type.IsValueType || (type.Attributes & TypeAttributes.Serializable) == 0 || (type.Namespace ?? "").StartsWith("System")) return value;
            object copy = Activator.CreateInstance(type, true);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized) f.SetValue(copy, CopyValue(f.GetValue(value), map));
            return copy;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static Delegate RemapDelegate(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate[] parts = d.GetInvocationList();
            if (parts.Length > 1) return Delegate.Combine(parts.Select(p => RemapDelegate(p, map)).ToArray());
            object target = RemapTarget(d.Target, map);
            return ReferenceEquals(target, d.Target) ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method);
        }

        // A listener written as a lambda keeps its captured scene objects in a closure; the copy
        // gets its own closure pointing at the copied objects.
        static object RemapTarget(object target, Dictionary<Object, Object> map)
        {
            if (target is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (target == null || !target.GetType().IsDefined(typeof(CompilerGeneratedAttribute))) return target;
            object clone = memberwiseClone.Invoke(target, null);
            foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(clone, RemapTarget(f.GetValue(target), map));
            return clone;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only calls the constructor; Unity's CreateInstance also calls Awake and OnEnable on
        /// the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    [AttributeUsage(AttributeTargets.Field)] public class PropertyAttribute : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope { Today, Week, AllTime }
}

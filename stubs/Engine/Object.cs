// Stand-in for UnityEngine.Object (the engine is not here), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // the [NonSerialized] and [Serializable] flags decide what a copy copies

namespace UnityEngine
{
    /// <summary>
    /// Base of what the engine owns. A destroyed object compares equal to null, as in the engine.
    /// </summary>
    public class Object
    {
        private string name_ = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return name_; }
            set { name_ = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        /// <summary>Only a comparison with null looks at whether the object was destroyed.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null;
            bool bNull = (object)b == null;
            if (aNull && bNull)
                return true;
            if (bNull)
                return a.destroyed;
            if (aNull)
                return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Destroys at once: a GameObject leaves its parent with its whole tree, and its behaviours
        /// lose their coroutines and Invokes.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
                return;
            if (obj is GameObject go)
                Host.DestroyGameObject(go);
            else
                obj.destroyed = true;
        }

        /// <summary>
        /// Copies a GameObject (or the GameObject of a component, returning the copy's component)
        /// with its whole tree. The copy is a root named "name(Clone)"; its components' fields are
        /// copied, references into the copied tree point at the copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if ((object)original == null || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            Component component = original as Component;
            GameObject source = component != null ? component.gameObject : original as GameObject;
            if (source == null)
                throw new ArgumentException("Only a GameObject or a component can be instantiated.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, from.GetType(), map);
            }
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.tag = source.tag;
            copy.activeSelf_ = source.activeSelf_;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (parent != null)
                Host.Attach(copy.transform, parent);
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                Component added = copy.AddComponent(c.GetType());
                if (c is Behaviour b)
                    ((Behaviour)added).enabled_ = b.enabled_;
                map[c] = added;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>Copies every instance field declared below the engine's own base classes.</summary>
        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized)
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        /// <summary>
        /// Engine objects of the copied tree map to their copies; arrays and List&lt;T&gt; get new
        /// containers; [Serializable] classes of the project or the UI kit are copied deeply; any
        /// other value or reference is kept.
        /// </summary>
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsValueType || value is string || value is Delegate || value is MemberInfo)
                return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            if ((type.Attributes & TypeAttributes.Serializable) != 0
                && (type.Namespace == null || !type.Namespace.StartsWith("System")))
            {
                if (map.TryGetValue(value, out object done))
                    return done;
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = copy;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CopyValue(f.GetValue(value), map));
                }
                return copy;
            }
            return value;
        }
    }
}

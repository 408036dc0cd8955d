// Stand-in for UnityEngine's GameObject (the engine is not here), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A named, tagged node of the scene with its components (the Transform first). A new
    /// GameObject is an active root until it is given a parent.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        private readonly Transform transform_;

        /// <summary>
        /// This stub accepts any string as a tag, while Unity throws when a tag not defined in the
        /// project is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform_ = new Transform();
            transform_.gameObject_ = this;
            components.Add(transform_);
            Host.AddRoot(this);
        }

        public Transform transform
        {
            get { return transform_; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelf_; }
        }

        /// <summary>Active itself and all its parents.</summary>
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform_; t != null; t = t.parent_)
                {
                    if (!t.gameObject_.activeSelf_)
                        return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            Host.SetActive(this, value);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                    return found;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                    found.Add(t);
            }
            return found.ToArray();
        }

        /// <summary>The first on this object or below it (depth first), on active objects only.</summary>
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        /// <summary>This object's first, then its children's depth first; active objects only.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            if (activeInHierarchy)
                Collect(this, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> found)
        {
            foreach (Component c in go.components)
            {
                if (c is T t)
                    found.Add(t);
            }
            foreach (Transform child in go.transform_.children)
            {
                if (child.gameObject_.activeSelf_)
                    Collect(child.gameObject_, found);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType == typeof(Transform))
                throw new ArgumentException("AddComponent needs a component type other than Transform: " + componentType);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject_ = this;
            components.Add(c);
            if (c is MonoBehaviour b)
                Host.Register(b);
            return c;
        }

        /// <summary>The first active object with that tag, searching the roots depth first.</summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // Any tag that no active object carries gives null here; Unity instead throws a
            // UnityException when the tag is not defined in the project.
            foreach (GameObject root in Host.Roots)
            {
                GameObject found = FindTag(root, tag);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static GameObject FindTag(GameObject go, string tag)
        {
            if (!go.activeSelf_)
                return null;
            if (go.tag == tag)
                return go;
            foreach (Transform child in go.transform_.children)
            {
                GameObject found = FindTag(child.gameObject_, tag);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

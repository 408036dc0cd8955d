// Stand-in for UnityEngine's Component, Behaviour and Transform (the engine is not here), written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A part of a GameObject; its name and tag are the GameObject's.</summary>
    public class Component : Object
    {
        internal GameObject gameObject_;

        public GameObject gameObject
        {
            get { return gameObject_; }
        }

        public Transform transform
        {
            get { return gameObject_.transform; }
        }

        public override string name
        {
            get { return gameObject_.name; }
            set { gameObject_.name = value; }
        }

        public string tag
        {
            get { return gameObject_.tag; }
            set { gameObject_.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject_.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject_.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject_.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject_.GetComponentsInChildren<T>();
        }
    }

    /// <summary>A component that can be switched off. Only enabled behaviours get Start and Update.</summary>
    public class Behaviour : Component
    {
        internal bool enabled_ = true;

        public bool enabled
        {
            get { return enabled_; }
            set { enabled_ = value; }
        }
    }

    /// <summary>
    /// Place in the tree (parent, ordered children) and local position, rotation and scale. The
    /// world position adds the parents' local positions (their rotation and scale are ignored).
    /// </summary>
    public class Transform : Component
    {
        internal Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform()
        {
        }

        /// <summary>Setting the parent keeps the world position, as SetParent(parent, true) does.</summary>
        public Transform parent
        {
            get { return parent_; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            Host.Attach(this, parent);
            if (worldPositionStays)
                position = world;
        }

        public Vector3 position
        {
            get { return parent_ == null ? localPosition : parent_.position + localPosition; }
            set { localPosition = parent_ == null ? value : value - parent_.position; }
        }

        public Quaternion rotation
        {
            get { return parent_ == null ? localRotation : parent_.rotation * localRotation; }
            set { localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
        }

        /// <summary>Turns by Euler angles in degrees about the local axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            return parent_ == null ? Host.RootIndex(gameObject) : parent_.children.IndexOf(this);
        }

        /// <summary>The child of that name (active or not); "a/b" goes down a path.</summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                    return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }
    }
}

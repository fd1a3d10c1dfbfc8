// Stand-in for Unity: objects, components, game objects and transforms. Destroy takes effect at
// the end of the frame; a destroyed object then compares equal to null, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name;

        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) Engine.DestroyQueue.Add(obj);
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object && this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Collider : Component { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.Objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            Engine.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var c in components)
                if (c is T && !c.destroyed) return (T)c;
            return null;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Engine.Objects)
                if (go.name == name && !go.destroyed) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The mesh here is empty and the collider is a plain Collider; Unity gives a quad its
            // built-in mesh and a MeshCollider.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }
    }

    /// <summary>Position-only parenting: a child's world position is its parent's plus its own.</summary>
    public sealed class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var world = position;
            if (_parent != null) _parent.children.Remove(this);
            _parent = parent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>
        /// Matches only a direct child's exact name; Unity's Transform.Find also accepts paths such
        /// as "a/b".
        /// </summary>
        public Transform Find(string name)
        {
            foreach (var c in children)
                if (c.gameObject.name == name && !c.destroyed) return c;
            return null;
        }

        public void Rotate(float x, float y, float z, Space space)
        {
            var q = Quaternion.Euler(x, y, z);
            rotation = space == Space.Self ? rotation * q : q * rotation;
        }
    }

    public enum Space { World, Self }

    public enum PrimitiveType { Quad }
}

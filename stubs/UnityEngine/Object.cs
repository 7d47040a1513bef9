// Stand-in for the Unity engine: objects, components and the Transform hierarchy, as far as src/ and
// player/ use them. It is not Unity: nothing here rotates or scales a parent, so a world position is
// the sum of the local ones, and SetParent keeps the local values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of what the engine owns. Tests false when null or destroyed, as `if (tex)` expects.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            return obj is not null && !obj.destroyed;
        }

        /// <summary>
        /// Copies a GameObject with its children and components under parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject copy = (original as GameObject).Clone(parent);
            if (copy.activeInHierarchy)
            {
                copy.ChangeActive(true);
            }

            return copy as T;
        }

        /// <summary>
        /// Takes the object out of the hierarchy and out of the frame loop at once; a second call does nothing.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                obj.OnDestroy();
            }
        }

        internal virtual void OnDestroy()
        {
            destroyed = true;
        }
    }

    public class GameObject : Object
    {
        private List<Component> components = new List<Component>();
        private bool active = true;

        /// <summary>
        /// A prefab registered in Resources: neither it nor its children are in the scene.
        /// </summary>
        internal bool isAsset;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get; private set; }

        public bool activeSelf => active;

        public bool activeInHierarchy =>
            active && !destroyed && (transform.parent ? transform.parent.gameObject.activeInHierarchy : !isAsset);

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy)
            {
                ChangeActive(!wasActive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.type) == null)
                {
                    AddComponent(require.type);
                }
            }

            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                FrameLoop.Add(behaviour);
                if (activeInHierarchy)
                {
                    FrameLoop.Call(behaviour, "OnEnable");
                }
            }

            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        private Component GetComponent(Type type)
        {
            return components.Find(type.IsInstanceOfType);
        }

        /// <summary>
        /// Calls OnEnable or OnDisable on the enabled scripts below this object that follow its state.
        /// </summary>
        internal void ChangeActive(bool nowActive)
        {
            foreach (Component component in components)
            {
                if (component is MonoBehaviour behaviour && behaviour.enabled)
                {
                    FrameLoop.Call(behaviour, nowActive ? "OnEnable" : "OnDisable");
                }
            }

            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.active)
                {
                    child.gameObject.ChangeActive(nowActive);
                }
            }
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = (GameObject)MemberwiseClone();
            copy.isAsset = false;
            copy.components = components.ConvertAll(component => component.CloneFor(copy));
            copy.transform = (Transform)copy.components[0];
            copy.transform.SetParent(parent);
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone(copy.transform);
            }

            return copy;
        }

        internal override void OnDestroy()
        {
            if (activeInHierarchy)
            {
                ChangeActive(false);
            }

            transform.SetParent(null);
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.OnDestroy();
            }

            components.ForEach(component => component.destroyed = true);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal Component CloneFor(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.OnCloned();
            return copy;
        }

        /// <summary>
        /// Gives a copy made by Instantiate its own state where it must not share the original's.
        /// </summary>
        internal virtual void OnCloned()
        {
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position => parent ? parent.position + localPosition : localPosition;

        public Quaternion rotation
        {
            get => localRotation;
            set => localRotation = value;
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// The first child of that name, active or not.
        /// </summary>
        public Transform Find(string n)
        {
            return children.Find(child => child.name == n);
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(Math.Clamp(index, 0, parent.children.Count), this);
        }

        internal override void OnCloned()
        {
            children = new List<Transform>();
            parent = null;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return FrameLoop.StartCoroutine(this, routine);
        }

        internal override void OnCloned()
        {
            started = false;
            FrameLoop.Add(this);
        }
    }

    /// <summary>
    /// A running coroutine: its script and where it stands.
    /// </summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
    }

    public class ScriptableObject : Object
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}

// Stand-in for Unity (UnityEngine), which can't run here: objects, components, behaviours and
// coroutines with the lifecycle the game's scripts rely on. Only the members the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// There is no == override, so a destroyed object never compares equal to null. Unity's Object
    /// does compare equal to null once destroyed.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }

        // Takes effect at the end of the frame; the scripts destroy whole GameObjects only.
        public static void Destroy(Object obj) => Host.destroying.Add((GameObject)obj);

        // Only one scene is ever loaded, so nothing is unloaded that this would have to keep.
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is Transform replacement)
            {
                // A RectTransform takes the place of the plain Transform, as on a UI object.
                replacement.parent = transform.parent;
                foreach (var child in transform.children.ToArray()) child.parent = replacement;
                transform.parent = null;
                components.Remove(transform);
                transform = replacement;
            }
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy) behaviour.Enable();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (activeInHierarchy != was) Activate(!was);
        }

        // Every object below counts as active (or not) before the first behaviour hears of it.
        internal void Activate(bool on)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                if (on) behaviour.Enable();
                else behaviour.Disable();
            }
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Activate(on);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        private float angle; // about Z, in degrees: the scripts rotate about Z only

        /// <summary>
        /// The position is a stored value only: changing a parent's position or rotation does not
        /// move its children. In Unity, a child's world position follows its parent.
        /// </summary>
        public Vector3 position { get; set; }

        public Vector3 localEulerAngles
        {
            get => new Vector3(0, 0, (angle % 360 + 360) % 360);
            set => angle = value.z;
        }

        public Quaternion localRotation
        {
            get => new Quaternion(0, 0, MathF.Sin(angle * MathF.PI / 360), MathF.Cos(angle * MathF.PI / 360));
            set => angle = MathF.Atan2(value.z, value.w) * 360 / MathF.PI;
        }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo) => this.angle += axis.z * angle;

        public void SetAsLastSibling()
        {
            parent?.children.Remove(this);
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class MonoBehaviour : Component
    {
        private bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Host.coroutines.Add(coroutine);
            Host.Advance(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine.owner == this) Host.Stop(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in Host.coroutines.Where(c => c.owner == this).ToArray()) Host.Stop(coroutine);
        }

        public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Host.time + time));

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
            Call("OnEnable");
            if (!started && !Host.starting.Contains(this)) Host.starting.Add(this);
        }

        internal void Disable()
        {
            Call("OnDisable");
            StopAllCoroutines();
        }

        /// <summary>
        /// A method name that matches no parameterless method is silently skipped. Unity logs an
        /// error when Invoke cannot find the method it names.
        /// </summary>
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int frame;
        internal double since;
        internal bool done;
        internal Coroutine waiter;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }
}

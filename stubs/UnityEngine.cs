// Stand-in for the Unity engine: the engine types the plugin calls, with Unity's plain behaviour and
// no renderer, physics or frame loop of its own. A host drives frames with SendMessage, presses keys
// for one frame and clicks drawn IMGUI buttons by their text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private bool _destroyed;

        public virtual string name { get; set; }

        internal virtual bool IsAlive => !_destroyed;

        public int GetInstanceID() => _id;

        /// <summary>Destroys a component, or a GameObject with all its components, calling their OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.Components.ToArray())
                    Destroy(component);
                GameObject.All.Remove(gameObject);
            }
            else if (obj is Component component && component.IsAlive)
            {
                component.Send("OnDestroy");
                component.gameObject.Components.Remove(component);
            }
            if (obj is not null)
                obj._destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.SelectMany(gameObject => gameObject.Components).OfType<T>().ToArray();

        public static bool operator ==(Object left, Object right) =>
            Alive(left) || Alive(right) ? ReferenceEquals(left, right) : true;

        public static bool operator !=(Object left, Object right) => !(left == right);

        public static implicit operator bool(Object obj) => Alive(obj);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => _id;

        private static bool Alive(Object obj) => obj is not null && obj.IsAlive;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new();
        internal readonly List<Component> Components = new();

        public GameObject(string name)
        {
            this.name = name;
            All.Add(this);
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Attaches a new component, then calls its Awake, as Unity does.</summary>
        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            Components.Add(component);
            component.Send("Awake");
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (var current = transform; current != null; current = current.parent)
            {
                var component = current.gameObject.GetComponent<T>();
                if (component != null)
                    return component;
            }
            return default;
        }

        /// <summary>Calls the named method on each component; after Update each running coroutine advances one step.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in Components.ToArray())
                component.Send(methodName);
            if (methodName == "Update")
                foreach (var behaviour in Components.OfType<MonoBehaviour>().ToArray())
                    behaviour.StepCoroutines();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal override bool IsAlive => base.IsAlive && gameObject.IsAlive;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Send(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public sealed class Transform : Component
    {
        public Vector3 position { get; set; }
        public Transform parent { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && IsAlive;
    }

    public class MonoBehaviour : Behaviour
    {
        private readonly List<IEnumerator> _coroutines = new();

        /// <summary>Runs the routine to its first yield; each later Update frame advances it one step.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                _coroutines.Add(routine);
            return new Coroutine();
        }

        public void StopAllCoroutines() => _coroutines.Clear();

        internal void StepCoroutines()
        {
            foreach (var routine in _coroutines.ToArray())
                if (_coroutines.Contains(routine) && !routine.MoveNext())
                    _coroutines.Remove(routine);
        }
    }

    public sealed class Coroutine
    {
    }

    /// <summary>A coroutine step; the stand-in advances one step per frame, whatever the wait.</summary>
    public sealed class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 left, Vector3 right) =>
            new(left.x - right.x, left.y - right.y, left.z - right.z);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public enum KeyCode
    {
        None = 0,
        E = 101,
        F8 = 289
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
        public static bool visible { get; set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new();

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);

        /// <summary>For a host: the key goes down in the next frame only.</summary>
        public static void Press(KeyCode key) => Pressed.Add(key);
    }

    /// <summary>Immediate-mode GUI: what is drawn is recorded, and a button reports the host's click.</summary>
    public static class GUI
    {
        /// <summary>For a host: the label and button texts drawn in the last OnGUI.</summary>
        public static readonly List<string> Drawn = new();

        /// <summary>For a host: the text of the button that is clicked in the next OnGUI.</summary>
        public static string Click { get; set; }

        public static void Label(Rect position, string text) => Drawn.Add(text);

        internal static bool Button(string text)
        {
            Drawn.Add("[" + text + "]");
            if (text != Click)
                return false;
            Click = null;
            return true;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static void Label(string text) => GUI.Drawn.Add(text);

        public static bool Button(string text) => GUI.Button(text);
    }
}

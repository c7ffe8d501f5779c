// Stand-in for the Unity engine (UnityEngine): no rendering, only the objects, components, messages,
// coroutines and frame loop that the scripts use, and PlayerLoop for the host that runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        bool destroyed;

        /// <summary>Destroys at once; a destroyed GameObject takes its components with it.</summary>
        public static void Destroy(Object obj)
        {
            // Unity instead finishes destruction after the current frame's Update loop.
            obj.destroyed = true;
            GameObject gameObject = obj as GameObject;
            // A destroyed component stays in its object's list and keeps getting Update, whereas
            // Unity removes it.
            if ((object)gameObject == null) return;
            PlayerLoop.objects.Remove(gameObject);
            foreach (Component component in gameObject.components) component.destroyed = true;
        }

        static bool Dead(Object obj) { return (object)obj == null || obj.destroyed; }

        /// <summary>A destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b) { return Dead(a) ? Dead(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;

        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        /// <summary>
        /// Inactive objects are found too, unlike Unity's Find, which returns only active ones.
        /// </summary>
        public static GameObject Find(string name) { return PlayerLoop.objects.FirstOrDefault(o => o.name == name); }

        public bool activeSelf { get { return _active; } }
        public bool active { get { return _active; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            // Only the flag changes: no OnEnable or OnDisable is called and children are not
            // affected, unlike Unity.
            _active = value;
            Debug.Log("[object] " + name + (value ? " on" : " off"));
        }

        /// <summary>Adds what [RequireComponent] names first, then calls Awake at once.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.type) == null) AddComponent(required.type);
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Awake runs even on an inactive object, unlike Unity, which waits until the object
            // becomes active.
            if (component is MonoBehaviour) ((MonoBehaviour)component).Call("Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        /// <summary>Calls the method of that name on each script of the object, with the value if one is given.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            object[] args = value == null ? new object[0] : new[] { value };
            bool received = false;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
                received |= behaviour.Call(methodName, args);
            if (!received) Debug.Log("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

        /// <summary>The component's part of a frame.</summary>
        internal virtual void Tick() { }
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        class Routine
        {
            public string name;
            public IEnumerator body;
            public int frame;
            public double until;
        }

        readonly List<Routine> routines = new List<Routine>();
        internal bool started;

        internal bool Call(string methodName, params object[] args)
        {
            MethodInfo method = GetType().GetMethods(Methods).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method != null) method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
            return method != null;
        }

        internal override void Tick()
        {
            if (enabled && started) Call("Update");
        }

        /// <summary>Runs the coroutine at once up to its first yield.</summary>
        public void StartCoroutine(string methodName)
        {
            Routine routine = new Routine { name = methodName, body = (IEnumerator)GetType().GetMethod(methodName, Methods).Invoke(this, null) };
            routines.Add(routine);
            Step(routine);
        }

        public void StopCoroutine(string methodName)
        {
            routines.RemoveAll(r => r.name == methodName);
        }

        void Step(Routine routine)
        {
            if (!routine.body.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            WaitForSeconds wait = routine.body.Current as WaitForSeconds;
            routine.frame = PlayerLoop.frameCount;
            routine.until = wait == null ? 0 : Time.now + wait.seconds;
        }

        /// <summary>Resumes each coroutine whose wait is over: a frame, or the seconds of WaitForSeconds.</summary>
        internal void ResumeCoroutines()
        {
            foreach (Routine routine in routines.ToArray())
                if (routines.Contains(routine) && routine.frame < PlayerLoop.frameCount && Time.now >= routine.until - 1e-6)
                    Step(routine);
        }
    }

    /// <summary>The host's side of the engine: runs the frames and clears the scene.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        public static int frameCount { get; private set; }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return objects.ToArray().Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>().ToArray());
        }

        /// <summary>Calls Start on the enabled scripts of active objects that have not started yet.</summary>
        public static void StartAll()
        {
            foreach (MonoBehaviour behaviour in Behaviours())
                if (behaviour.enabled && !behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
        }

        /// <summary>One frame: Start where due, Update on active objects, then the coroutines.</summary>
        public static void Frame()
        {
            StartAll();
            frameCount++;
            Time.now += Time.deltaTime;
            foreach (GameObject gameObject in objects.ToArray())
                if (gameObject.activeSelf)
                    foreach (Component component in gameObject.components.ToArray()) component.Tick();
            foreach (MonoBehaviour behaviour in Behaviours()) behaviour.ResumeCoroutines();
        }

        public static void Run(float seconds)
        {
            for (int frames = (int)Math.Round(seconds / Time.deltaTime); frames > 0; frames--) Frame();
        }

        /// <summary>Destroys every object, as unloading the scene does, and sets the clock back.</summary>
        public static void Clear()
        {
            foreach (GameObject gameObject in objects.ToArray()) Object.Destroy(gameObject);
            Time.now = 0;
        }
    }

    public static class Time
    {
        internal static double now;

        /// <summary>
        /// Derived from the target frame rate, 30 when unset, whereas Unity measures the real time
        /// between frames.
        /// </summary>
        public static float deltaTime { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); } }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static int sleepTimeout;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Log10(float f) { return (float)Math.Log10(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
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

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }

        public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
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

    public class Camera : Behaviour
    {
        float _aspect;

        public Rect rect = new Rect(0, 0, 1, 1);

        public float aspect
        {
            // Reads 0 until set, whereas Unity's camera reports the screen's aspect ratio by
            // default.
            get { return _aspect; }
            set
            {
                _aspect = value;
                Debug.Log("[camera] aspect " + value.ToString("0.000"));
            }
        }
    }

    public class TextMesh : Component { }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type) { this.type = type; }
    }
}

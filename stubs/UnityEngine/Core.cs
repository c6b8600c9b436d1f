// Stand-in for Unity's engine core (UnityEngine): objects, components, the player loop, time,
// input, maths. Plain: no rendering, physics or scenes. The example host drives the frames through
// PlayerLoop.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave }

    public class Object
    {
        static int _nextId;
        int _id = ++_nextId;
        internal bool destroyed;
        string _name;
        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags;

        public int GetInstanceID() { return _id; }
        public override int GetHashCode() { return _id; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        /// <summary>
        /// Gives the bare name, or the type name when the name is null. Unity's ToString gives the
        /// name followed by the type in parentheses.
        /// </summary>
        public override string ToString() { return name ?? GetType().Name; }

        // Unity's destroyed-equals-null.
        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }

        /// <summary>Copies a component (with its GameObject) the way Unity clones a prefab: fields
        /// are copied, lists get their own copy, then the copy wakes.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Unlike Unity, only a component can be cloned, and a GameObject or any other object
            // throws. The clone's GameObject gets just that component and a fresh Transform. Every
            // field is copied, private and unserialized ones included.
            var src = original as Component;
            if (src == null) throw new ArgumentException("Cannot instantiate " + original);
            var obj = new GameObject(src.gameObject.name + "(Clone)");
            obj.layer = src.gameObject.layer;
            obj.transform.position = position; obj.transform.rotation = rotation;
            var copy = CloneFields(src);
            obj.Attach(copy);
            return copy as T;
        }

        static Component CloneFields(Component src)
        {
            var copy = (Component)src.MemberwiseCloneObject();
            copy.ResetIdentity();
            for (Type t = copy.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(copy);
                    if (v is IList list && v.GetType().IsGenericType)
                    {
                        var fresh = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var item in list) fresh.Add(item);
                        f.SetValue(copy, fresh);
                    }
                    // A plain (serialized) class held by value in Unity: the copy gets its own.
                    else if (v != null && v.GetType().IsClass && !(v is Object) && !(v is string) && !(v is Delegate) && !(v is IEnumerable))
                        f.SetValue(copy, CloneMethod.Invoke(v, null));
                }
            return copy;
        }

        internal object MemberwiseCloneObject() { var copy = (Object)MemberwiseClone(); copy._id = ++_nextId; return copy; }
        static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once, where Unity waits for the end of the frame.
            // Destroying a Transform takes its whole GameObject, which Unity refuses with an
            // error.
            if (!Alive(obj)) return;
            if (obj is Component c && !(obj is Transform)) { c.gameObject.Detach(c); return; }
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.DestroyAll();
            else obj.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("GameObject") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.go = this;
            components.Add(transform);
            All.Add(this);
        }

        /// <summary>
        /// Only the flag changes. Unlike Unity, no OnEnable or OnDisable is sent, and an object
        /// activated later never gets the Awake it skipped.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            // Unity wakes a behaviour as soon as it is added to an active object (a prefab sleeps).
            if (!activeSelf) return;
            PlayerLoop.Send(c, "Awake");
            if (c is Behaviour b && b.enabled) PlayerLoop.Send(c, "OnEnable");
        }

        internal void Detach(Component c)
        {
            if (!components.Remove(c)) return;
            PlayerLoop.Send(c, "OnDestroy");
            c.destroyed = true;
        }

        internal void DestroyAll()
        {
            foreach (var c in components.ToArray()) if (!(c is Transform)) Detach(c);
            transform.destroyed = true;
            destroyed = true;
            All.Remove(this);
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return null;
        }

    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go != null ? go.transform : null; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        internal void ResetIdentity() { destroyed = false; go = null; }

        public T GetComponent<T>() where T : class { return go != null ? go.GetComponent<T>() : null; }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                // Sent even when the GameObject is inactive, where Unity sends these messages only
                // to active objects.
                if (go != null) PlayerLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && go != null && go.activeSelf && !destroyed; } }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>
    /// There is no parent or children here, so position and rotation are always world values.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-9f) rotation = Quaternion.LookRotation(d);
        }
        public Vector3 InverseTransformDirection(Vector3 d) { return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w) * d; }
    }

    /// <summary>The engine's frame order, run by the host: FixedUpdate, Update, LateUpdate, then
    /// OnGUI; Start before a behaviour's first FixedUpdate.</summary>
    public static class PlayerLoop
    {
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<Component> _started = new HashSet<Component>();
        public static Action<Exception> OnException = e => Console.WriteLine("[Error  :  Unity] " + e);
        /// <summary>Runs between LateUpdate and OnGUI (the host's game loop uses it) and after OnGUI.</summary>
        public static event Action AfterLateUpdate, EndOfFrame;

        internal static void Send(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!_methods.TryGetValue(key, out var m))
            {
                for (Type t = c.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _methods[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { OnException(e.InnerException); }
        }

        static List<Behaviour> Live()
        {
            var r = new List<Behaviour>();
            foreach (var g in GameObject.All.ToArray())
                if (g.activeSelf)
                    foreach (var c in g.components.ToArray())
                        if (c is Behaviour b && b.isActiveAndEnabled) r.Add(b);
            return r;
        }

        /// <summary>Runs one frame of dt seconds of real time.</summary>
        public static void Frame(float dt)
        {
            Time.Advance(dt);
            var live = Live();
            foreach (var b in live) if (_started.Add(b)) Send(b, "Start");
            // FixedUpdate runs exactly once per frame whatever dt is, where Unity runs it zero or
            // more times on its fixed timestep.
            foreach (var b in live) if (b.isActiveAndEnabled) Send(b, "FixedUpdate");
            foreach (var b in live) if (b.isActiveAndEnabled) Send(b, "Update");
            foreach (var b in live) if (b.isActiveAndEnabled) Send(b, "LateUpdate");
            AfterLateUpdate?.Invoke();
            GUI.BeginFrame();
            if (Input.pressed.Count > 0)
            {
                // A key pressed this frame reaches OnGUI as its own KeyDown pass before the repaint.
                foreach (var k in Input.pressed)
                {
                    Event.current = new Event { type = EventType.KeyDown, keyCode = k };
                    foreach (var b in Live()) Send(b, "OnGUI");
                }
                GUI.BeginFrame();
            }
            Event.current = new Event { type = EventType.Repaint };
            foreach (var b in Live()) Send(b, "OnGUI");
            Event.current = null;
            GUI.EndFrame();
            EndOfFrame?.Invoke();
            Input.pressed.Clear();
        }

        /// <summary>Destroys every object, as when the player quits.</summary>
        public static void Quit()
        {
            foreach (var g in GameObject.All.ToArray()) Object.Destroy(g);
            _started.Clear();
        }
    }

    public static class Time
    {
        public static float time, deltaTime, realtimeSinceStartup;
        public static float timeScale = 1f;
        public static int frameCount;
        internal static void Advance(float dt)
        {
            frameCount++;
            // Real time advances only by the host's dt, not by the wall clock as in Unity.
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public static class Input
    {
        /// <summary>Keys the host presses this frame.</summary>
        public static readonly List<KeyCode> pressed = new List<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
    }

    public static class Application
    {
        public static string unityVersion = "stand-in";
        /// <summary>
        /// The working directory, unlike Unity's per-platform user data folder.
        /// </summary>
        public static string persistentDataPath = System.IO.Directory.GetCurrentDirectory();
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class Debug
    {
        public static void Log(object m) { Console.WriteLine(m); }
    }

    public struct LayerMask
    {
        /// <summary>The layers the parts and the host name; every object starts on Default.</summary>
        static readonly string[] Names = { "Default", "Obstacle", "Building" };
        /// <summary>
        /// Only the three listed names resolve, to layers 0, 1 and 2. Unity reads the names from
        /// the project's layer settings.
        /// </summary>
        public static int NameToLayer(string name) { return string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(Names, name); }
        public static int GetMask(params string[] names)
        {
            int m = 0;
            foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public static class Physics
    {
        /// <summary>True when a live object on a layer in the mask stands within the radius (objects
        /// count as points).</summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            foreach (var g in GameObject.All)
                if (g.activeSelf && (layerMask & (1 << g.layer)) != 0 && (g.transform.position - position).sqrMagnitude <= radius * radius)
                    return true;
            return false;
        }
    }

    public static class Random
    {
        static System.Random _r = new System.Random(1);
        public static void InitState(int seed) { _r = new System.Random(seed); }
        public static float value { get { return (float)_r.NextDouble(); } }
        public static int Range(int min, int max) { return max <= min ? min : _r.Next(min, max); }
        public static float Range(float min, float max) { return min + (max - min) * (float)_r.NextDouble(); }
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}

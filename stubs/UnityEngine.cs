// Plain stand-in of the Unity engine (UnityEngine): not the engine, only the members the scripts call,
// behaving as the scripts rely on. Host is the host's side: it runs frames, pauses and ends the run.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        /// <summary>
        /// A component's name here is its own and starts null, while in Unity a component's name is
        /// its GameObject's name.
        /// </summary>
        public string name { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x && this == x;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction is immediate here: the object reads as null and leaves its lists at once,
        /// while Unity destroys it after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() => destroyed = true;

        public static T FindObjectOfType<T>() where T : Object =>
            Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        // A copy of the object with its components (their fields copied) and its children.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => ((GameObject)original).Clone(original.name + "(Clone)");
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Host.objects.Add(this);
            Attach(typeof(Transform));
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(r.type.IsInstanceOfType)) AddComponent(r.type);
            var c = Attach(type);
            // Awake is sent even when the GameObject is inactive, and no OnEnable follows; Unity
            // holds Awake until the object becomes active.
            Host.Send(c, "Awake");
            return c;
        }

        Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is Transform t && components.Count > 0)
            {
                t.parent = transform.parent;
                foreach (var child in transform.children.ToArray()) child.parent = t;
                transform.parent = null;
                components[0] = t;
            }
            else components.Add(c);
            JsonUtility.Defaults(c, 0);
            return c;
        }

        internal GameObject Clone(string copyName)
        {
            var copy = new GameObject(copyName) { active = active };
            foreach (var c in components.Skip(1))
            {
                var d = copy.Attach(c.GetType());
                // Fields are copied as they stand, so references inside the copy still point at
                // the originals, which Unity repoints at the copies; the enabled flag and a
                // RectTransform are not carried over.
                for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(Host.Members | BindingFlags.DeclaredOnly))
                        f.SetValue(d, f.GetValue(c));
                Host.Send(d, "Awake");
            }
            foreach (var child in transform.children) child.gameObject.Clone(child.gameObject.name).transform.parent = copy.transform;
            return copy;
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
            transform.parent = null;
            foreach (var c in components.Skip(1).ToArray()) Destroy(c);
            Host.objects.Remove(this);
        }

        IEnumerable<GameObject> Up()
        {
            for (var t = transform; t != null; t = t.parent) yield return t.gameObject;
        }

        IEnumerable<GameObject> Down() => transform.children.SelectMany(c => c.gameObject.Down()).Prepend(this);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
        public T[] GetComponentsInParent<T>() => Up().SelectMany(g => g.components.OfType<T>()).ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => Down().SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            gameObject.components.Remove(this);
            if (this is MonoBehaviour)
            {
                Host.routines.RemoveAll(r => r.owner == this);
                Host.Send(this, "OnDestroy");
            }
        }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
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
            var c = new Coroutine(this, routine);
            Host.routines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName, object value) =>
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, Host.Members).Invoke(this, new[] { value }));

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
            Host.routines.Remove(routine);
        }
    }

    public class YieldInstruction
    {
        internal virtual bool keepWaiting => false;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly float until;
        /// <summary>
        /// The deadline is fixed at construction, so an instance kept and yielded again won't wait;
        /// Unity starts the wait when the instruction is yielded.
        /// </summary>
        public WaitForSeconds(float seconds) => until = Time.time + seconds;
        internal override bool keepWaiting => Time.time < until;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        object waitFor;
        int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal override bool keepWaiting => !done;

        /// <summary>
        /// Any other yielded value, a nested IEnumerator included, waits one frame here; Unity runs
        /// a yielded IEnumerator as a nested coroutine and waits for it.
        /// </summary>
        internal bool Ready(bool endOfFrame) => waitFor switch
        {
            WaitForEndOfFrame _ => endOfFrame,
            YieldInstruction y => !endOfFrame && !y.keepWaiting,
            _ => !endOfFrame && Time.frameCount > frame,
        };

        internal void Step()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Console.WriteLine(e); more = false; }
            if (!more)
            {
                done = true;
                Host.routines.Remove(this);
                return;
            }
            waitFor = routine.Current;
            frame = Time.frameCount;
        }
    }

    /// <summary>The host's part: frames, pause and resume, the end of a run.</summary>
    public static class Host
    {
        internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Func<bool>> operations = new List<Func<bool>>();
        internal static string clicked;

        internal static void Send(Object target, string message, params object[] args)
        {
            try { target.GetType().GetMethod(message, Members)?.Invoke(target, args); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (var b in objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
                if (!b.destroyed && b.enabled) yield return b;
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var c in routines.ToList())
                if (!c.done && c.Ready(endOfFrame)) c.Step();
        }

        /// <summary>One frame: Start, Update, coroutines, OnGUI, then the end of the frame.</summary>
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            operations.RemoveAll(tick => tick());
            foreach (var b in Live())
                if (!b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in Live())
                if (b.started) Send(b, "Update");
            Resume(false);
            // OnGUI runs once a frame here; Unity calls it once per GUI event, at least twice a
            // frame.
            foreach (var b in Live()) Send(b, "OnGUI");
            clicked = null;
            Resume(true);
        }

        /// <summary>The user clicks the IMGUI button with this label; the next frame's OnGUI sees it.</summary>
        public static void Click(string label) => clicked = label;

        /// <summary>The app goes to the background (true) or comes back (false).</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in Live()) Send(b, "OnApplicationPause", paused);
        }

        /// <summary>Ends the run: every object is destroyed and the clock starts again.</summary>
        public static void Quit()
        {
            foreach (var g in objects.Where(g => g.transform.parent == null).ToList()) Object.Destroy(g);
            objects.Clear();
            routines.Clear();
            operations.Clear();
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
            SceneManagement.SceneManager.active = default;
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory for the process only; Unity writes PlayerPrefs to disk.
        /// </summary>
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => prefs[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void DeleteKey(string key) => prefs.Remove(key);
        public static void DeleteAll() => prefs.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string dataPath { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public static class Mathf
    {
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Always true here, and isPlaying stays true; Unity returns false when no default clip is
        /// set, and isPlaying clears when the clip ends.
        /// </summary>
        public bool Play() => isPlaying = true;
    }

    public class AsyncOperation : YieldInstruction
    {
        // Progress rises over frames to 0.9 and stays there until activation is allowed; then it completes.
        internal AsyncOperation(Action complete) => Host.operations.Add(() =>
        {
            // Progress rises a fixed 0.3 a frame, so with activation allowed it completes on the
            // fourth frame: 0.3, 0.6, 0.9, then done.
            if (progress < 0.9f) progress = Math.Min(0.9f, progress + 0.3f);
            else if (allowSceneActivation) { progress = 1f; isDone = true; complete(); }
            return isDone;
        });

        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get; private set; }
        internal override bool keepWaiting => !isDone;
    }

    public class WWW : YieldInstruction
    {
        WWW(string error) => this.error = error;
        public string error { get; }

        /// <summary>Reads a file:// URL at once; error tells why it can't.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            try
            {
                // The bytes are only checked and dropped, and the version is ignored; Unity caches
                // by version and hands back an assetBundle.
                File.ReadAllBytes(new Uri(url).LocalPath);
                return new WWW(null);
            }
            catch (Exception e) { return new WWW(e.Message); }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Takes the width and height of the PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only a PNG header's size is read and no pixels are decoded; JPEG data gives false
            // here, while Unity's LoadImage also loads JPEG.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public void SetTexture(int nameID, Texture value) => mainTexture = value;
    }

    public class Renderer : Component
    {
        Material _material;
        public Material material { get => _material ??= new Material(); set => _material = value; }
    }

    public class MeshRenderer : Renderer { }

    public static class GUILayout
    {
        /// <summary>True in the OnGUI after the host clicks the button with this label.</summary>
        public static bool Button(string text) => Host.clicked == text;
    }

    public class StateMachineBehaviour : Object { }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type type) => this.type = type;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Scene active;
        public static Scene GetActiveScene() => active;
        /// <summary>
        /// Any name succeeds and only the active scene's name changes, with no objects unloaded;
        /// Unity loads only scenes in the build and replaces the old scene's objects.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => new AsyncOperation(() => active = new Scene { name = sceneName });
    }
}

// Stand-in for the Unity engine's player loop (stubs/UnityEngine): FrameDriver (host API), lifecycle calls, coroutines and yield instructions, Time, Debug, Application, Scene management.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Host API: the player and tests drive frames through this.
    public static class FrameDriver
    {
        static readonly object gate = new object();
        static List<Action> posted = new List<Action>();
        static List<GameObject> objects = new List<GameObject>();
        static List<(Object obj, float at)> destroys = new List<(Object, float)>();

        internal static string DataRoot { get; private set; } = Directory.GetCurrentDirectory();

        public static void Init(string dataRoot)
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (!g.destroyed && g.tr.parentT == null)
                {
                    DestroyNow(g);
                }
            }
            objects.Clear();
            destroys.Clear();
            lock (gate)
            {
                posted.Clear();
            }
            DataRoot = Path.GetFullPath(dataRoot);
            Directory.CreateDirectory(Application.persistentDataPath);
            Time.Reset();
            PlayerPrefs.Reset();
            SceneManager.Reset();
            AssetBundle.Reset();
        }

        public static void Post(Action action)
        {
            lock (gate)
            {
                posted.Add(action);
            }
        }

        // Sends an application message (OnApplicationFocus/OnApplicationPause/OnApplicationQuit) to every active behaviour.
        public static void SendApplicationMessage(string methodName, params object[] args)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.isActiveAndEnabled)
                {
                    Lifecycle.Call(b, methodName, args);
                }
            }
        }

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            List<Action> work;
            lock (gate)
            {
                work = posted;
                posted = new List<Action>();
            }
            foreach (Action a in work)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            // Unlike Unity, this stub never calls FixedUpdate. Each step runs only posted actions,
            // Start, Update with due Invokes, coroutines, LateUpdate, end-of-frame coroutines and
            // then due destroys.
            MonoBehaviour[] all = Behaviours();
            foreach (MonoBehaviour b in all)
            {
                if (b.isActiveAndEnabled && b.awoken && !b.started)
                {
                    b.started = true;
                    Lifecycle.Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in all)
            {
                if (b.isActiveAndEnabled && b.started)
                {
                    Lifecycle.Call(b, "Update");
                    RunInvokes(b);
                }
            }
            RunCoroutines(all, false);
            foreach (MonoBehaviour b in all)
            {
                if (b.isActiveAndEnabled && b.started)
                {
                    Lifecycle.Call(b, "LateUpdate");
                }
            }
            RunCoroutines(Behaviours(), true);
            foreach (var d in destroys.ToArray())
            {
                if (d.at <= Time.time)
                {
                    destroys.Remove(d);
                    DestroyNow(d.obj);
                }
            }
            objects.RemoveAll(g => g.destroyed);
        }

        static void RunCoroutines(MonoBehaviour[] all, bool endOfFrame)
        {
            foreach (MonoBehaviour b in all)
            {
                foreach (Coroutine c in b.routines.ToArray()) c.Tick(endOfFrame);
            }
        }

        static void RunInvokes(MonoBehaviour b)
        {
            foreach (var inv in b.invokes.ToArray())
            {
                if (inv.at <= Time.time && b.invokes.Remove(inv))
                {
                    Lifecycle.Call(b, inv.method);
                }
            }
        }

        static MonoBehaviour[] Behaviours() => objects.Where(g => !g.destroyed && !g.isAsset).SelectMany(g => g.comps.OfType<MonoBehaviour>()).ToArray();

        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> AllSceneObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToArray();

        internal static void QueueDestroy(Object obj, float t)
        {
            destroys.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                GameObject[] tree = go.Subtree().ToArray();
                bool active = go.activeInHierarchy;
                foreach (GameObject g in tree)
                {
                    foreach (Behaviour b in g.comps.OfType<Behaviour>().ToArray()) Retire(b, active && g.activeInHierarchy);
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.comps) c.destroyed = true;
                    g.destroyed = true;
                }
                go.tr.parentT?.children.Remove(go.tr);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
                    return;
                }
                if (c is Behaviour b)
                {
                    Retire(b, c.go.activeInHierarchy);
                }
                c.go.comps.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Retire(Behaviour b, bool active)
        {
            if (b.awoken && b.enabled && active)
            {
                Lifecycle.Call(b, "OnDisable");
            }
            (b as MonoBehaviour)?.StopAllCoroutines();
            if (b.awoken)
            {
                Lifecycle.Call(b, "OnDestroy");
            }
        }

        internal static void UnloadScene()
        {
            foreach (GameObject g in AllSceneObjects())
            {
                if (g.tr.parentT == null && !g.keep)
                {
                    DestroyNow(g);
                }
            }
            objects.RemoveAll(g => g.destroyed);
        }
    }

    // Calls engine messages by name on any visibility, walking the class chain; exceptions are logged.
    static class Lifecycle
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (!cache.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethodDefinition);
                }
                cache[key] = m;
            }
            return m;
        }

        internal static void Activate(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && b.go.activeInHierarchy && !b.destroyed)
            {
                Call(b, "OnEnable");
            }
        }

        internal static bool Call(Component target, string name, params object[] args)
        {
            args ??= new object[] { null };
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null && args.Length == 1)
            {
                m = FindMethod(target.GetType(), name, 0);
                args = Array.Empty<object>();
            }
            if (m == null)
            {
                return false;
            }
            try
            {
                object r = m.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.go.activeInHierarchy)
                {
                    mb.StartCoroutine(e);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int yieldFrame;
        float resumeAt;
        internal bool done;
        internal IEnumerator Root { get; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.routines.Remove(this);
        }

        internal void Tick(bool endOfFrame)
        {
            if (!done && Ready(endOfFrame))
            {
                Advance();
            }
        }

        bool Ready(bool endOfFrame)
        {
            if (wait is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            switch (wait)
            {
                case WaitForSeconds _:
                    return Time.time >= resumeAt;
                case CustomYieldInstruction c:
                    return !c.keepWaiting;
                case AsyncOperation a:
                    return a.isDone;
                case Coroutine c:
                    return c.done;
                default:
                    return yieldFrame != Time.frameCount;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                wait = cur;
                yieldFrame = Time.frameCount;
                if (cur is WaitForSeconds ws)
                {
                    resumeAt = Time.time + ws.seconds;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool doneFlag;
        Action<AsyncOperation> onCompleted;
        public virtual bool isDone => doneFlag;
        /// <summary>
        /// Progress here is only 0 or 1, unlike Unity, which also reports values in between while
        /// an operation is loading.
        /// </summary>
        public virtual float progress => doneFlag ? 1 : 0;

        // Handlers added after completion run at once, as in the engine.
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    onCompleted += value;
                }
            }
            remove => onCompleted -= value;
        }

        // Marks the operation done and raises completed (call on the main thread).
        protected internal void Complete()
        {
            doneFlag = true;
            Action<AsyncOperation> h = onCompleted;
            onCompleted = null;
            try
            {
                h?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Completes at the start of the next frame.
        internal void CompleteNextFrame() => FrameDriver.Post(Complete);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = time = 0;
            frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string condition, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            Console.Out.WriteLine(prefix + condition.Replace("\r", "").Replace("\n", " | "));
            Application.RaiseLog(condition, stackTrace, type);
        }

        static string Text(object message) => message?.ToString() ?? "Null";
        static string Trace() => new StackTrace(2, false).ToString();

        public static void Log(object message) => Write(LogType.Log, Text(message), Trace());
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), Trace());
        public static void LogError(object message) => Write(LogType.Error, Text(message), Trace());
        // The console line names the throwing frame; the full trace goes to logMessageReceived.
        public static void LogException(Exception exception)
        {
            string trace = exception.StackTrace ?? "";
            string top = trace.Split('\n')[0].Trim();
            Console.Out.WriteLine("[Exception] " + exception.GetType().FullName + ": " + exception.Message.Replace("\n", " | ") + (top.Length > 0 ? " (" + top + ")" : ""));
            Application.RaiseLog(exception.GetType().FullName + ": " + exception.Message, trace, LogType.Exception);
        }
    }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// The platform is always Android and isEditor is always false in this stub. Unity reports
        /// the platform it is actually running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static string dataPath => FrameDriver.DataRoot;
        public static string streamingAssetsPath => Path.Combine(FrameDriver.DataRoot, "StreamingAssets");
        public static string persistentDataPath => Path.Combine(FrameDriver.DataRoot, "persistent");

        /// <summary>
        /// This stub only logs the URL, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        /// <summary>
        /// This stub returns every live root object, including those kept across loads. Unity moves
        /// such objects out of the active scene into its own DontDestroyOnLoad scene.
        /// </summary>
        public GameObject[] GetRootGameObjects() => FrameDriver.AllSceneObjects().Where(g => g.tr.parentT == null).ToArray();
    }

    public static class SceneManager
    {
        static Scene active;
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void Reset()
        {
            active = new Scene { name = "Boot" };
        }

        public static Scene GetActiveScene() => active;

        // Completes at the start of the next frame, as the engine does.
        public static void LoadScene(string sceneName)
        {
            FrameDriver.Post(() =>
            {
                Scene old = active;
                FrameDriver.UnloadScene();
                // Any scene name is accepted and no scene content is loaded. The build index is
                // the old one plus one, whatever the name. Unity takes the index from the build
                // settings and reports an error for a scene that is not in them.
                active = new Scene { name = sceneName, buildIndex = old.buildIndex + 1 };
                sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            });
        }
    }
}

/*
 * Stand-in for the engine's player loop, and the host's entry into it. A host (the example, a test)
 * calls Load to start a new empty scene on a stand-in data folder, builds the scene as the editor
 * would, then runs frames. Each frame sends the messages in the engine's order: Start, FixedUpdate,
 * Update, coroutines, posted async continuations, LateUpdate, OnGUI, end-of-frame coroutines, then
 * pending destroys. Pause, Quit, Validate and DrawGizmos play the player's and the editor's parts.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static long nextSeq;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly FrameContext context = new FrameContext();
        private static readonly string chosenData = Environment.GetEnvironmentVariable("OBBETIA_STUB_DATA");
        private static int generation;
        private static bool quitRequested, quit;

        /// <summary>The stand-in data folder that Load chose.</summary>
        public static string DataFolder { get; private set; }

        /// <summary>The data folder copied beside the program: stubs/data of the source tree.</summary>
        public static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "stubdata");

        /// <summary>The file that the native stand-ins log to, besides standard output.</summary>
        public static string NativeLogFile => Path.Combine(Path.GetTempPath(), $"obbetia-stubs-{Environment.ProcessId}.log");

        /// <summary>When set, each frame lasts Time.deltaTime of real time, so native threads keep pace.</summary>
        public static bool Paced { get; set; } = true;

        /// <summary>
        /// Ends the current scene (every object is destroyed) and starts an empty one on a data folder:
        /// the one given, else the one that OBBETIA_STUB_DATA names, else the default. Out of play
        /// mode (the editor), only [ExecuteInEditMode] behaviours get messages.
        /// </summary>
        public static void Load(string dataFolder = null, bool playMode = true)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (GameObject go in objects.ToList()) Destroy(go, true);
            objects.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            posted.Clear();
            quitRequested = quit = false;
            dataFolder ??= chosenData;
            DataFolder = Path.GetFullPath(string.IsNullOrEmpty(dataFolder) ? DefaultDataFolder : dataFolder);
            File.WriteAllText(NativeLogFile, "");
            SetNativeEnv("OBBETIA_STUB_DATA", DataFolder);
            SetNativeEnv("OBBETIA_STUB_DEFAULT", DefaultDataFolder);
            SetNativeEnv("OBBETIA_STUB_LOG", NativeLogFile);
            SetNativeEnv("OBBETIA_STUB_GEN", (++generation).ToString());
            StandIn.Load();
            Directory.CreateDirectory(Application.persistentDataPath);
            Application.isPlaying = playMode;
            Time.Reset();
        }

        /// <summary>What the native stand-ins have logged since Load.</summary>
        public static string NativeLog() => File.ReadAllText(NativeLogFile);

        /// <summary>Runs frames; Application.Quit takes effect at the end of a frame, and no frame runs after it.</summary>
        public static void Frame(int count = 1)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            for (int i = 0; i < count && !quit; i++)
            {
                DateTime start = DateTime.UtcNow;
                Time.Advance();
                Input.BeginFrame(Time.frameCount);
                Graphics.drawn.Clear();
                DestroyPending();
                foreach (MonoBehaviour b in Live())
                {
                    if (b.started || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }

                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-4f)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    SendAll("FixedUpdate");
                }

                SendAll("Update");
                StepCoroutines(false);
                for (int n = posted.Count; n > 0 && posted.TryDequeue(out var work); n--) Run(() => work.Item1(work.Item2));
                SendAll("LateUpdate");
                GUI.labels.Clear();
                SendAll("OnGUI");
                StepCoroutines(true);
                DestroyPending();
                if (quitRequested) Quit();
                TimeSpan rest = TimeSpan.FromSeconds(Time.deltaTime) - (DateTime.UtcNow - start);
                if (Paced && rest > TimeSpan.Zero) Thread.Sleep(rest);
            }
        }

        /// <summary>Runs frames until the condition holds, at most maxFrames; returns whether it held.</summary>
        public static bool FrameUntil(Func<bool> condition, int maxFrames = 500)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) Frame();
            return condition();
        }

        /// <summary>The player losing (true) or regaining (false) focus on a phone: OnApplicationPause.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in Live().Where(b => b.isActiveAndEnabled)) Send(b, "OnApplicationPause", paused);
        }

        /// <summary>The player quitting: OnApplicationQuit, then every object is destroyed.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in Live().Where(b => b.isActiveAndEnabled)) Send(b, "OnApplicationQuit");
            foreach (GameObject go in objects.ToList()) Destroy(go, true);
            quit = true;
        }

        internal static void RequestQuit() => quitRequested = true;

        /// <summary>The editor's OnValidate, as after a field of the component is changed in the inspector.</summary>
        public static void Validate(MonoBehaviour behaviour) => Send(behaviour, "OnValidate");

        /// <summary>The editor's scene view: OnDrawGizmos on every component; returns the lines drawn.</summary>
        public static List<(Vector3 from, Vector3 to, Color color)> DrawGizmos()
        {
            Gizmos.lines.Clear();
            foreach (MonoBehaviour b in All()) Send(b, "OnDrawGizmos");
            return Gizmos.lines.ToList();
        }

        /// <summary>The rectangles that Graphics.DrawTexture was given in the last frame.</summary>
        public static IReadOnlyList<Rect> TextureDraws => Graphics.drawn;

        /// <summary>The labels that OnGUI drew in the last frame.</summary>
        public static IReadOnlyList<string> GuiLabels => GUI.labels;

        internal static Object Find(Type type) =>
            objects.Where(o => !o.destroyed && o.activeInHierarchy)
                .SelectMany(o => o.components).FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        internal static void Added(Component c)
        {
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            var subtree = new List<GameObject> { go };
            for (int i = 0; i < subtree.Count; i++)
                subtree.AddRange(subtree[i].transform.children.Select(t => t.gameObject).Where(g => g.activeSelf));
            foreach (Component c in subtree.SelectMany(g => g.components).ToList())
            {
                if (active)
                {
                    if (!c.awoken) Wake(c);
                    else if (c is Behaviour { enabled: true }) Send(c, "OnEnable");
                }
                else if (c.awoken && c is Behaviour { enabled: true })
                {
                    Send(c, "OnDisable");
                    StopCoroutines(r => r.owner == c);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.awoken && b.gameObject.activeInHierarchy) Send(b, b.enabled ? "OnEnable" : "OnDisable");
        }

        private static void Wake(Component c)
        {
            if (!Application.isPlaying && !c.GetType().IsDefined(typeof(ExecuteInEditMode), false)) return;
            c.awoken = true;
            Send(c, "Awake");
            if (c is Behaviour { enabled: true } && !c.destroyed) Send(c, "OnEnable");
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (obj is null || obj.destroyed) return;
            if (!immediate)
            {
                if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
                return;
            }

            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) Destroy(child.gameObject, true);
                foreach (Component c in go.components.ToList()) Destroy(c, true);
                go.transform.parent = null;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                if (c.awoken && c is Behaviour { enabled: true } && c.gameObject.activeInHierarchy) Send(c, "OnDisable");
                if (c.awoken) Send(c, "OnDestroy");
                StopCoroutines(r => r.owner == c);
                c.gameObject.components.Remove(c);
            }

            obj.destroyed = true;
        }

        private static void DestroyPending()
        {
            foreach (Object obj in pendingDestroy.ToList()) Destroy(obj, true);
            pendingDestroy.Clear();
        }

        private static IEnumerable<MonoBehaviour> All() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        private static List<MonoBehaviour> Live() =>
            All().Where(b => b.awoken && !b.destroyed)
                .OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0)
                .ThenBy(b => b.seq).ToList();

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour b in Live())
            {
                if (b.isActiveAndEnabled && !b.destroyed && (Application.isPlaying || b.GetType().IsDefined(typeof(ExecuteInEditMode), false)))
                    Send(b, message);
            }
        }

        /// <summary>
        /// Calls the message on the most derived class that declares it, private methods of base
        /// classes included; an exception is logged and the frame goes on, as in the engine.
        /// </summary>
        private static object Send(Component c, string message, params object[] args)
        {
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = c.GetType(); method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }

            object result = null;
            if (method != null) Run(() => result = method.Invoke(c, args));
            return result;
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException { InnerException: { } inner } ? inner : e);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine { owner = owner, routine = routine, name = name };
            coroutines.Add(c);
            Step(c, false);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(which).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) continue;
                bool ready = c.waitingFor switch
                {
                    WaitForEndOfFrame _ => endOfFrame && (c.yieldFrame < Time.frameCount || !c.yieldedAtEndOfFrame),
                    WaitForSeconds w => !endOfFrame && Time.time >= w.resumeAt,
                    WaitUntil u => !endOfFrame && c.yieldFrame < Time.frameCount && u.predicate(),
                    Coroutine child => !endOfFrame && child.done,
                    _ => !endOfFrame && c.yieldFrame < Time.frameCount
                };
                if (ready) Step(c, endOfFrame);
            }
        }

        private static void Step(Coroutine c, bool endOfFrame)
        {
            bool more = false;
            Run(() => more = c.routine.MoveNext());
            if (!more || c.done)
            {
                c.done = true;
                coroutines.Remove(c);
                return;
            }

            c.waitingFor = c.routine.Current;
            c.yieldFrame = Time.frameCount;
            c.yieldedAtEndOfFrame = endOfFrame;
            if (c.waitingFor is WaitForSeconds w) w.resumeAt = Time.time + w.seconds;
        }

        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>.NET's own environment does not reach native getenv, so libc's is set.</summary>
        private static void SetNativeEnv(string name, string value) => setenv(name, value, 1);

        /// <summary>Async continuations come back to the frame loop's thread, as in the engine.</summary>
        private sealed class FrameContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

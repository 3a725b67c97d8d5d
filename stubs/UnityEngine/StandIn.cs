// Stand-in for the Unity engine's player loop: not the engine, only what drives the game's scripts outside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The stand-in's own entry: the host and the tests run frames on simulated time through it.</summary>
    public static class StandIn
    {
        internal enum Phase { Fixed, Update, EndOfFrame }

        sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float due, repeat; public bool done; }

        static readonly Queue<Action> posted = new Queue<Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> scripts = new List<Component>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int order;

        /// <summary>Raised by Reset, after the engine's own state is cleared: other stand-ins clear theirs here.</summary>
        public static event Action OnReset;

        /// <summary>Runs the action at the start of the next frame (as a reply from a network would arrive).</summary>
        public static void Post(Action action)
        {
            lock (posted) posted.Enqueue(action);
        }

        /// <summary>Runs n frames of 1/60 s each.</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        /// <summary>Runs the frames that fill the given seconds of unscaled time.</summary>
        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / Time.FrameStep - 1e-3));

        /// <summary>Runs frames until done() holds (checked before each frame) or maxFrames have run; returns done().</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++) RunFrame();
            return done();
        }

        /// <summary>Sends a message (e.g. "OnApplicationPause", true) to every script on an active object, as the engine does for application events.</summary>
        public static void SendToAll(string message, params object[] args)
        {
            foreach (var c in scripts.ToArray())
                if (!c.destroyed && c.gameObject.activeInHierarchy) Message(c, message, args);
        }

        /// <summary>Loads an asset (a ScriptableObject) as the engine loads one from the project: its serialized fields from JSON (a reference to another asset as its path under Resources), then Awake and OnEnable.</summary>
        public static T LoadAsset<T>(string json) where T : ScriptableObject => (T)LoadAsset(typeof(T), json);

        internal static ScriptableObject LoadAsset(Type type, string json)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = type.Name;
            JsonUtility.PopulateAsset(json, asset);
            Message(asset, "Awake");
            Message(asset, "OnEnable");
            return asset;
        }

        /// <summary>Destroys every object, clears scenes, time, queues and registered resources; data (PlayerPrefs) comes from dataPath.</summary>
        public static void Reset(string dataPath)
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            scripts.Clear();
            invokes.Clear();
            toDestroy.Clear();
            operations.Clear();
            lock (posted) posted.Clear();
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            Application.Reset();
            Application.SetDataPath(dataPath);
            PlayerPrefs.Load();
            // A fixed seed of 0 makes every run draw the same numbers, whereas Unity seeds its
            // generator differently at each start.
            Random.InitState(0);
            Debug.Exceptions.Clear();
            Debug.logger.logEnabled = true;
            OnReset?.Invoke();
        }

        static void RunFrame()
        {
            Time.Advance();

            Action[] now;
            lock (posted) { now = posted.ToArray(); posted.Clear(); }
            foreach (var a in now)
                try { a(); } catch (Exception e) { Debug.LogException(e); }

            foreach (var op in operations.ToArray())
                if (op.Advance()) operations.Remove(op);

            float frameDelta = Time.deltaTime;
            // No physics runs between these FixedUpdate steps, and the catch-up has no cap: Unity
            // stops adding steps once Time.maximumDeltaTime is reached, while here a frame runs
            // every fixed step its time covers.
            while (Time.fixedDeltaTime > 0f && Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                RunStarts();
                Broadcast("FixedUpdate");
                ResumeCoroutines(Phase.Fixed);
            }
            Time.deltaTime = frameDelta;

            RunStarts();
            Broadcast("Update");
            RunInvokes();
            ResumeCoroutines(Phase.Update);
            Broadcast("LateUpdate");
            // Nothing is rendered, so end-of-frame coroutines resume right after LateUpdate, where
            // Unity resumes them after rendering.
            ResumeCoroutines(Phase.EndOfFrame);
            RunDestroys();
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                var pending = scripts.Where(c => c.startPending && IsLive(c)).ToArray();
                if (pending.Length == 0) return;
                foreach (var c in pending)
                {
                    if (!c.startPending || !IsLive(c)) continue;
                    c.startPending = false;
                    c.started = true;
                    Message(c, "Start");
                }
            }
        }

        static bool IsLive(Component c) => !c.destroyed && (c is Behaviour b ? b.isActiveAndEnabled : c.gameObject.activeInHierarchy);

        static void Broadcast(string message)
        {
            foreach (var c in scripts.ToArray())
                if (c.started && IsLive(c)) Message(c, message);
        }

        static void ResumeCoroutines(Phase phase)
        {
            foreach (var c in scripts.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.coroutines.Count == 0) continue;
                foreach (var co in mb.coroutines.ToArray())
                {
                    if (co.IsDone) continue;
                    bool waiting;
                    try { waiting = co.Waiting(phase); }
                    catch (Exception e) { Debug.LogException(e); co.Stop(); continue; }
                    if (!waiting) co.Step();
                }
            }
        }

        // Invoke and InvokeRepeating, by method name, on scaled time.
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            if (FindMethod(owner.GetType(), method, 0) == null) { Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called."); return; }
            invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            foreach (var e in invokes) if (e.owner == (object)owner && (method == null || e.method == method)) e.done = true;
            invokes.RemoveAll(e => e.done);
        }
        static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (e.done || Time.time + 1e-6f < e.due) continue;
                if (e.owner.destroyed) { e.done = true; continue; }
                if (e.repeat > 0f) e.due += e.repeat; else if (e.repeat == 0f) e.due = Time.time; else e.done = true;
                Message(e.owner, e.method);
            }
            invokes.RemoveAll(e => e.done);
        }

        internal static void AddOperation(AsyncOperation op) => operations.Add(op);

        internal static void ScheduleDestroy(Object obj, float t) => toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        static void RunDestroys()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                var due = toDestroy.Where(kv => kv.Value <= Time.time + 1e-6f).ToArray();
                if (due.Length == 0) return;
                toDestroy.RemoveAll(kv => kv.Value <= Time.time + 1e-6f);
                foreach (var kv in due) Object.DestroyImmediate(kv.Key);
            }
        }

        // The registry of live objects.
        internal static int Register(GameObject go) { objects.Add(go); return ++order; }
        internal static void Unregister(GameObject go) => objects.Remove(go);
        internal static void Register(Component c) { if (!scripts.Contains(c)) scripts.Add(c); }
        internal static IEnumerable<GameObject> AllGameObjects() => objects.ToArray();

        // Lifecycle messages.
        internal static void ComponentAdded(Component c)
        {
            if (c is Transform) return;
            if (!scripts.Contains(c)) scripts.Add(c);
            if (c.gameObject.activeInHierarchy) Wake(c);
        }
        static void Wake(Component c)
        {
            if (!c.awoken) { c.awoken = true; Message(c, "Awake"); }
            if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled) && !c.enableSent)
            {
                c.enableSent = true;
                Message(c, "OnEnable");
                if (!c.started) c.startPending = true;
            }
        }
        static void Sleep(Component c)
        {
            if (c.enableSent) { c.enableSent = false; Message(c, "OnDisable"); }
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else if (b.enableSent) { b.enableSent = false; Message(b, "OnDisable"); }
        }
        internal static void ComponentGone(Component c, bool wasActive)
        {
            if (c is Transform) return;
            if (c.enableSent) { c.enableSent = false; Message(c, "OnDisable"); }
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); CancelInvokes(mb, null); }
            if (c.awoken) Message(c, "OnDestroy");
            scripts.Remove(c);
        }
        /// <summary>Sends Awake/OnEnable or OnDisable through a hierarchy whose activeInHierarchy changed.</summary>
        internal static void ActivationChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after) return;
            if (after) Activate(go); else Deactivate(go, true);
        }
        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (!c.destroyed && !(c is Transform) && go.activeInHierarchy)
                {
                    if (!scripts.Contains(c)) scripts.Add(c);
                    Wake(c);
                }
            foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
        }
        static void Deactivate(GameObject go, bool root)
        {
            if (!root && !go.activeSelf) return;
            foreach (var c in go.components.ToArray())
                if (!c.destroyed && !(c is Transform)) Sleep(c);
            foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject, false);
        }

        /// <summary>Finds a method by name on the class or its bases, at any access level, taking argCount parameters.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (methods)
            {
                if (methods.TryGetValue(key, out var found)) return found;
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                    if (found != null) break;
                }
                methods[key] = found;
                return found;
            }
        }

        /// <summary>Calls a message on a script (any access level); an IEnumerator result runs as a coroutine; exceptions are logged. True if the script has it.</summary>
        internal static bool Message(Object target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name, args.Length);
            if (m == null && args.Length > 0) { m = FindMethod(target.GetType(), name, 0); args = new object[0]; }
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb && !mb.destroyed) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }
    }
}

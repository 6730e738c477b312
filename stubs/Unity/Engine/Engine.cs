// Stand-in for Unity's player loop: the host (examples/Player, tests) boots it and steps frames.
// It keeps every object, runs the lifecycle messages (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy), coroutines, deferred Destroy and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        internal const int DontDestroyScene = -1;
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        private static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        private static readonly List<CoroutineState> coroutines = new List<CoroutineState>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> orderCache = new Dictionary<Type, int>();
        private static readonly Dictionary<int, string> sceneNames = new Dictionary<int, string>();
        private static string pendingScene;
        private static int nextSceneHandle = 1;
        private static float fixedAccumulator;

        internal static int ActiveSceneHandle { get; private set; }

        /// <summary>Host hooks: input devices update before the frame, physics after each FixedUpdate pass.</summary>
        public static event Action BeforeFrame;
        internal static event Action FixedStep;
        internal static event Action AfterUpdate;
        /// <summary>Every Debug message, with its type. The Player prints them.</summary>
        public static Action<LogType, string> Log = (type, text) => Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");

        public static bool QuitRequested { get; private set; }
        public static int ExceptionCount { get; private set; }
        public static Exception LastException { get; private set; }
        public static float FrameTime { get; set; } = 1f / 60f;

        // ----- settings (environment variables, overridable by code before Boot) -----
        public static RuntimePlatform Platform { get; set; } = ParsePlatform(Environment.GetEnvironmentVariable("STANDIN_PLATFORM"));
        public static string DataPath { get; set; } = Environment.GetEnvironmentVariable("STANDIN_DATA") is string d && d.Length > 0
            ? d : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "StandIn");
        public static int ScreenWidth { get; set; } = ParseScreen(0);
        public static int ScreenHeight { get; set; } = ParseScreen(1);
        public static string ResourcesRoot { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        private static RuntimePlatform ParsePlatform(string s) => Enum.TryParse(s, true, out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer;
        private static int ParseScreen(int i)
        {
            string s = Environment.GetEnvironmentVariable("STANDIN_SCREEN");
            string[] parts = (s ?? "").Split('x');
            return parts.Length == 2 && int.TryParse(parts[i], out int v) && v > 0 ? v : (i == 0 ? 1920 : 1080);
        }

        /// <summary>
        /// Does what the Unity player does at start-up: BeforeSceneLoad methods, the first scene
        /// (sceneLoaded), then AfterSceneLoad methods.
        /// </summary>
        public static void Boot(string firstScene, params Assembly[] gameAssemblies)
        {
            Reset();
            var methods = gameAssemblies.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList();
            foreach (var x in methods.Where(x => x.a.loadType != RuntimeInitializeLoadType.AfterSceneLoad)) Invoke(null, x.m, null);
            OpenScene(firstScene);
            foreach (var x in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) Invoke(null, x.m, null);
        }

        /// <summary>Destroys everything and clears the loop's state (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) if (go && go.transform.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); pendingDestroy.Clear(); coroutines.Clear();
            sceneNames.Clear();
            SceneManager.ClearHandlers();
            pendingScene = null; QuitRequested = false; ExceptionCount = 0; LastException = null;
            Time.Reset(); fixedAccumulator = 0f;
            ActiveSceneHandle = nextSceneHandle++;
            sceneNames[ActiveSceneHandle] = "";
            sceneNames[DontDestroyScene] = "DontDestroyOnLoad";
            PlayerPrefs.Unload();
            UnityEngine.InputSystem.InputSystem.Reset();
            Devices.Reset();
        }

        /// <summary>Runs one frame of FrameTime seconds.</summary>
        public static void Step() => Step(FrameTime);

        public static void Step(float dt)
        {
            Time.BeginFrame(dt);
            BeforeFrame?.Invoke();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.timeScale > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                FixedStep?.Invoke();
            }
            RunStarts();
            Broadcast("Update");
            AfterUpdate?.Invoke();
            RunCoroutines();
            Broadcast("LateUpdate");
            EndFrame();
        }

        public static void Steps(int frames) { for (int i = 0; i < frames && !QuitRequested; i++) Step(); }
        public static void Run(float seconds) => Steps(Mathf.CeilToInt(seconds / FrameTime - 1e-4f));

        private static void EndFrame()
        {
            for (int i = 0; i < pendingDestroy.Count; i++)
            {
                var (obj, at) = pendingDestroy[i];
                if (at > Time.time) continue;
                pendingDestroy.RemoveAt(i--);
                if (obj) DestroyNow(obj);
            }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                foreach (GameObject go in objects.ToList())
                {
                    if (go && go.transform.parent == null && go.sceneHandle != DontDestroyScene) DestroyNow(go);
                }
                OpenScene(name);
            }
        }

        private static void OpenScene(string name)
        {
            sceneNames.Remove(ActiveSceneHandle);
            ActiveSceneHandle = nextSceneHandle++;
            sceneNames[ActiveSceneHandle] = name;
            SceneManager.RaiseSceneLoaded(SceneOf(ActiveSceneHandle));
        }

        internal static void RequestScene(string name) { pendingScene = name; }
        internal static Scene SceneOf(int handle) => new Scene(handle, sceneNames.TryGetValue(handle, out string n) ? n : "");

        internal static void RequestQuit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            Broadcast("OnApplicationQuit", activeOnly: true);
        }

        /// <summary>Sends OnApplicationPause(paused) to every active script, as a phone going to the background does.</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (Behaviour b in behaviours.ToList()) if (b.isActiveAndEnabled) SendMessage(b, "OnApplicationPause", paused);
        }

        // ----- objects -----
        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> AllGameObjects() => objects.Where(g => g);
        internal static int RootIndex(Transform t) => objects.Where(g => g && g.transform.parent == null).Select(g => g.transform).ToList().IndexOf(t);

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in objects.ToList())
            {
                if (!go || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type == typeof(GameObject)) { yield return go; continue; }
                foreach (Component c in go.components.ToList())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void SetSceneRecursive(Transform t, int handle)
        {
            foreach (Transform d in t.SelfAndDescendants()) d.gameObject.sceneHandle = handle;
        }

        private static int OrderOf(Type t)
        {
            if (!orderCache.TryGetValue(t, out int o))
            {
                o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                orderCache[t] = o;
            }
            return o;
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is Behaviour b)) return;
            int order = OrderOf(b.GetType());
            int index = behaviours.FindLastIndex(x => OrderOf(x.GetType()) <= order);
            behaviours.Insert(index + 1, b);
            if (b.gameObject.activeInHierarchy) Activate(b);
        }

        private static void Activate(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                SendMessage(b, "Awake");
                if (b.isDestroyed) return;
                if (!pendingStart.Contains(b)) pendingStart.Add(b);
            }
            if (b.enabledFlag && b.gameObject.activeInHierarchy && !b.onEnableCalled)
            {
                b.onEnableCalled = true;
                SendMessage(b, "OnEnable");
            }
        }

        private static void Deactivate(Behaviour b)
        {
            if (b.onEnableCalled)
            {
                b.onEnableCalled = false;
                SendMessage(b, "OnDisable");
            }
        }

        internal static void BehaviourEnabledChanged(Behaviour b)
        {
            if (!b.gameObject.activeInHierarchy || !b.awoken) return;
            if (b.enabledFlag) Activate(b); else Deactivate(b);
        }

        internal static void HierarchyActiveChanged(GameObject root, bool active)
        {
            foreach (Transform t in root.transform.SelfAndDescendants())
            {
                GameObject go = t.gameObject;
                if (go.isDestroyed || (go != root && !go.activeSelf)) continue;
                if (active && !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToList())
                {
                    if (!(c is Behaviour b) || b.isDestroyed) continue;
                    if (active) Activate(b);
                    else { Deactivate(b); if (b is MonoBehaviour mb) StopAllCoroutines(mb); }
                }
            }
        }

        private static void RunStarts()
        {
            var ready = pendingStart.Where(b => b.isActiveAndEnabled).OrderBy(b => OrderOf(b.GetType())).ToList();
            foreach (Behaviour b in ready)
            {
                pendingStart.Remove(b);
                if (b.isDestroyed || b.started) continue;
                b.started = true;
                MethodInfo m = FindMethod(b.GetType(), "Start");
                if (m == null) continue;
                object result = Invoke(b, m, null);
                if (result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            pendingStart.RemoveAll(b => b.isDestroyed);
        }

        private static void Broadcast(string message, bool activeOnly = true)
        {
            foreach (Behaviour b in behaviours.ToList())
            {
                if (b.isDestroyed || (activeOnly && !b.isActiveAndEnabled)) continue;
                if (message != "OnApplicationQuit" && !b.started) continue;
                MethodInfo m = FindMethod(b.GetType(), message);
                if (m != null) Invoke(b, m, null);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t) => pendingDestroy.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform t) DestroyGameObject(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else { obj.OnDestroyedInternal(); obj.isDestroyed = true; }
        }

        private static void DestroyGameObject(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList()) DestroyGameObject(child.gameObject);
            foreach (Component c in go.components.ToList()) if (!(c is Transform)) DestroyComponent(c);
            go.transform.parentRef?.children.Remove(go.transform);
            go.transform.parentRef = null;
            go.transform.isDestroyed = true;
            go.isDestroyed = true;
            objects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.isDestroyed) return;
            if (c is Behaviour b)
            {
                Deactivate(b);
                if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                if (b.awoken) SendMessage(b, "OnDestroy");
                behaviours.Remove(b);
                pendingStart.Remove(b);
            }
            c.OnDestroyedInternal();
            c.isDestroyed = true;
        }

        // ----- Instantiate -----
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Transform ft) CopyTransform(ft, (Transform)pair.Value);
            // Lifecycle runs once the whole copy stands, as after Unity's Instantiate.
            foreach (Transform t in clone.transform.SelfAndDescendants())
                foreach (Component c in t.gameObject.components.ToList())
                {
                    c.OnAddedInternal();
                    ComponentAdded(c);
                }
            return original is GameObject ? clone : map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var t = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            var go = new GameObject(source.name, t) { layer = source.layer, tag = source.tag };
            go.activeSelfFlag = source.activeSelf;
            map[source] = go; map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObjectRef = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                if (child.isDestroyed) continue;
                GameObject cc = CloneHierarchy(child.gameObject, map);
                cc.transform.parentRef = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        private static void CopyTransform(Transform from, Transform to)
        {
            if (from is RectTransform fr && to is RectTransform tr)
            {
                tr.anchorMin = fr.anchorMin; tr.anchorMax = fr.anchorMax; tr.pivot = fr.pivot;
                tr.sizeDelta = fr.sizeDelta; tr.anchoredPosition3D = fr.anchoredPosition3D;
            }
            else to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
        }

        /// <summary>
        /// Copies what Unity serializes: every field of the stand-in's own components, and the
        /// public or [SerializeField] fields of scripts. References into the copied hierarchy are
        /// pointed at the copy; UnityEvents lose the listeners added from code.
        /// </summary>
        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(Behaviour); t = t.BaseType)
            {
                bool engineLevel = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    #pragma warning disable SYSLIB0050 // [NonSerialized] marks the stand-in's playback state, which Unity does not copy.
                    if (f.IsNotSerialized || f.IsInitOnly && !engineLevel) continue;
#pragma warning restore SYSLIB0050
                    if (!engineLevel && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object v = f.GetValue(from);
                    if (v is Events.UnityEventBase ev) v = ev.CloneWithoutRuntimeListeners();
                    else v = Remap(v, map);
                    f.SetValue(to, v);
                }
            }
        }

        /// <summary>
        /// Only Object references and arrays or generic lists of Objects are remapped or copied.
        /// Any other reference, such as an int[], a List&lt;int&gt; or an instance of a
        /// [Serializable] class, is shared by the original and the clone. Unity's Instantiate gives
        /// the clone its own copy of serialized arrays, lists and nested classes.
        /// </summary>
        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (v is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return v;
        }

        // ----- messages -----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
                if (m != null) break;
            }
            methodCache[(type, name)] = m;
            return m;
        }

        internal static void SendMessage(Object target, string name, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return;
            object result = Invoke(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
            if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void ReportException(Exception e)
        {
            ExceptionCount++;
            LastException = e;
            Log(LogType.Exception, e.ToString());
        }

        // ----- coroutines -----
        private sealed class CoroutineState
        {
            public MonoBehaviour owner;
            public Coroutine handle;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waitFor;
            public int frame;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var state = new CoroutineState { owner = owner, handle = new Coroutine() };
            state.stack.Push(routine);
            coroutines.Add(state);
            Advance(state);
            return state.handle;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (CoroutineState s in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList()) Finish(s);
        }

        private static void Finish(CoroutineState s)
        {
            coroutines.Remove(s);
            s.handle.done = true;
        }

        private static bool Ready(CoroutineState s)
        {
            if (s.frame == Time.frameCount) return false;
            switch (s.waitFor)
            {
                case null: return true;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                // Any yielded object that is neither an IEnumerator, a Coroutine nor an
                // AsyncOperation resumes on the next frame here. This includes an object of a type
                // such as Unity's WaitForSeconds or WaitForFixedUpdate, which in Unity holds the
                // coroutine for its time or until the next physics step.
                default: return true;
            }
        }

        private static void RunCoroutines()
        {
            foreach (CoroutineState s in coroutines.ToList())
            {
                if (!coroutines.Contains(s)) continue;
                if (!s.owner || !s.owner.gameObject.activeInHierarchy) { Finish(s); continue; }
                if (Ready(s)) Advance(s);
            }
        }

        private static void Advance(CoroutineState s)
        {
            s.waitFor = null;
            while (s.stack.Count > 0)
            {
                IEnumerator top = s.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { ReportException(e); Finish(s); return; }
                if (!coroutines.Contains(s)) return;
                if (!more) { s.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { s.stack.Push(nested); continue; }
                s.waitFor = y;
                s.frame = Time.frameCount;
                return;
            }
            Finish(s);
        }
    }
}

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { internal bool done; }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
    }
}

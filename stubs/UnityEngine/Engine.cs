// Stand-in for the Unity engine: the host surface (not Unity API) that example/ and tests/ drive,
// and the frame loop behind it: scene loading, Awake/OnEnable/Start/Update/LateUpdate/OnDisable/
// OnDestroy messages on the most derived type, coroutines, destruction at the end of the frame and
// pointer input for the EventSystem.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Engine
    {
        // Settings: where Application.streamingAssetsPath points, and the PlayerPrefs file.
        public static string streamingAssetsPath = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
        public static string prefsPath = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity-stand-in", "playerprefs.txt");

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<KeyValuePair<string, Object>> resources = new List<KeyValuePair<string, Object>>();
        static readonly Queue<Action> input = new Queue<Action>();
        static string pendingScene;
        static int building;
        static bool inFrame, endOfFrame;
        internal static string activeScene = "";
        internal static event Action<float> onFrame;
        internal static event Action onReset;

        // --- host surface ---

        public static void AddScene(string name, Action build) { scenes[name] = build; }

        public static void AddResource(string path, Object obj)
        {
            if (obj is GameObject go)
            {
                go.isPrefab = true;
                roots.Remove(go);
                behaviours.RemoveAll(b => b.gameObject.transform.root == go.transform);
            }
            resources.Add(new KeyValuePair<string, Object>(path, obj));
        }

        public static void PointerDown(Vector2 screen) { input.Enqueue(() => { Input.Press(screen, true); EventSystem.current.Down(screen); }); }
        public static void PointerMove(Vector2 screen) { input.Enqueue(() => { Input.Press(screen, Input.held); EventSystem.current.Move(screen); }); }
        public static void PointerUp(Vector2 screen) { input.Enqueue(() => { Input.Press(screen, false); EventSystem.current.Up(screen); }); }
        public static void PressKey(KeyCode key) { input.Enqueue(() => Input.keysDown.Add(key)); }

        public static void Run(float seconds)
        {
            // Frames here are a fixed 1/60 s, where Unity measures each frame's time. The count is
            // rounded, so Run(0.5) steps 30 frames, Run(0.01) steps one and Run(0.005) steps none.
            for (int i = 0, n = (int)Math.Round(seconds * 60); i < n; i++) Step(1f / 60f);
        }

        public static void Step(float dt)
        {
            inFrame = true;
            try
            {
                Time.frameCount++;
                Time.deltaTime = dt;
                Time.time += dt;
                if (pendingScene != null) LoadPendingScene();
                AwakePending();
                foreach (Behaviour b in Live())
                    if (b.awakened && !b.started && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
                if (input.Count > 0) input.Dequeue()();
                foreach (Behaviour b in Live())
                    if (b.started && b.isActiveAndEnabled) Send(b, "Update");
                foreach (Coroutine c in coroutines.ToArray())
                    if (!c.done && c.endOfFrame < 0 && Ready(c)) Advance(c);
                onFrame?.Invoke(dt);
                foreach (Behaviour b in Live())
                    if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
                endOfFrame = true;
                foreach (Coroutine c in coroutines.ToArray())
                    if (!c.done && c.endOfFrame >= 0 && c.endOfFrame <= Time.frameCount) { c.endOfFrame = -1; Advance(c); }
                foreach (var pair in toDestroy.ToArray())
                    if (pair.Value <= Time.time + 1e-4f) { toDestroy.Remove(pair); DestroyNow(pair.Key); }
                coroutines.RemoveAll(c => c.done);
                Input.EndFrame();
            }
            finally { inFrame = endOfFrame = false; }
        }

        public static void Reset()
        {
            inFrame = true;
            try { foreach (GameObject go in roots.ToArray()) DestroyNow(go); }
            finally { inFrame = false; }
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); toDestroy.Clear(); scenes.Clear(); resources.Clear(); input.Clear();
            pendingScene = null; activeScene = ""; building = 0;
            Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0;
            Input.Clear();
            // Reset seeds Random with 0, so every run after it draws the same values, while Unity
            // seeds it anew each launch.
            Random.rng = new System.Random(0);
            EventSystem.current = new EventSystem();
            AudioListener.volume = 1;
            // After Reset, PlayerPrefs use a temp file named by the process id instead of the
            // UNITY_PLAYERPREFS or application-data path. They therefore do not carry over between
            // processes as Unity's do.
            prefsPath = Path.Combine(Path.GetTempPath(), "unity-stand-in-prefs-" + Environment.ProcessId + ".txt");
            PlayerPrefs.DeleteAll();
            onReset?.Invoke();
        }

        // --- scene ---

        internal static void RequestScene(string name)
        {
            if (!scenes.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            pendingScene = name;
        }

        static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in roots.ToArray())
                if (!go.keepOnLoad) DestroyNow(go);
            activeScene = name;
            building++;
            try { scenes[name](); }
            finally { building--; }
        }

        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }
        internal static List<Transform> RootTransforms() { return roots.Select(r => r.transform).ToList(); }
        internal static void MoveRoot(GameObject go, int index) { roots.Remove(go); roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go); }

        // Every live scene object in hierarchy order (roots in order, then depth first).
        internal static IEnumerable<GameObject> SceneObjects()
        {
            var stack = new Stack<Transform>(roots.Where(r => !r.destroyed).Select(r => r.transform).Reverse());
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--)
                    if (!t.children[i].destroyed) stack.Push(t.children[i]);
            }
        }

        internal static IEnumerable<Component> SceneComponents() { return SceneObjects().SelectMany(go => go.components.ToArray()); }

        static Behaviour[] Live() { return behaviours.Where(b => !b.destroyed && b.gameObject.inScene).ToArray(); }

        // --- lifecycle ---

        static bool Deferring { get { return !inFrame || building > 0; } }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is Behaviour b) || !c.gameObject.inScene) return;
            behaviours.Add(b);
            if (!Deferring && c.gameObject.activeInHierarchy) Awaken(b);
        }

        internal static void Created(GameObject root)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
                if (c is Behaviour b) behaviours.Add(b);
            if (!Deferring) AwakeSubtree(root);
        }

        static void AwakePending()
        {
            foreach (Behaviour b in Live())
                if (!b.awakened && b.gameObject.activeInHierarchy) Awaken(b);
        }

        static void AwakeSubtree(GameObject go)
        {
            foreach (Component c in go.GetComponentsInChildren<Component>())
                if (c is Behaviour b && !b.awakened && !b.destroyed && b.gameObject.activeInHierarchy) Awaken(b);
        }

        static void Awaken(Behaviour b)
        {
            b.awakened = true;
            Send(b, "Awake");
            if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Send(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (!go.inScene) return;
            if (active)
            {
                foreach (Component c in go.GetComponentsInChildren<Component>())
                    if (c is Behaviour b && b.awakened && b.enabled) Send(b, "OnEnable");
                if (!Deferring) AwakeSubtree(go);
                return;
            }
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
            {
                if (!(c is Behaviour b) || !b.awakened) continue;
                if (b.enabled && WasActive(c.transform, go.transform)) Send(b, "OnDisable");
                if (b is MonoBehaviour m) StopCoroutines(co => co.owner == m);
            }
        }

        // Whether everything from t up to (not including) top is active, i.e. t was active before
        // top changed.
        static bool WasActive(Transform t, Transform top)
        {
            for (; t != top; t = t.parent)
                if (!t.gameObject.activeSelf) return false;
            return true;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                Component[] all = go.GetComponentsInChildren<Component>(true);
                if (go.inScene)
                {
                    foreach (Component c in all)
                        if (c is Behaviour b && b.awakened && b.isActiveAndEnabled) Send(b, "OnDisable");
                    foreach (Component c in all)
                        if (c is Behaviour b && b.awakened) Send(b, "OnDestroy");
                }
                if (go.transform.m_Parent != null) go.transform.m_Parent.children.Remove(go.transform);
                roots.Remove(go);
                MarkDestroyed(go);
            }
            else if (obj is Component comp)
            {
                if (comp is Behaviour b && b.awakened)
                {
                    if (b.isActiveAndEnabled) Send(b, "OnDisable");
                    Send(b, "OnDestroy");
                }
                comp.gameObject.components.Remove(comp);
                comp.destroyed = true;
                if (comp is MonoBehaviour m) StopCoroutines(c => c.owner == m);
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Transform t in go.transform.children.ToArray()) MarkDestroyed(t.gameObject);
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour m) StopCoroutines(co => co.owner == m);
            }
            go.destroyed = true;
        }

        // --- messages ---

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = m;
        }

        // Calls the named method on the most derived type that declares it; an IEnumerator result
        // runs as a coroutine. Returns whether a method was found.
        internal static bool Send(Behaviour b, string name, object value = null)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            try
            {
                object result = m.Invoke(b, args);
                // Any message whose method returns an IEnumerator starts a coroutine here, Update
                // included, so such an Update would add one each frame. Unity rejects coroutines
                // for messages such as Awake and Update.
                if (result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        internal static object Invoke(Behaviour b, string name, object value)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            return m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { value });
        }

        // --- coroutines ---

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines.Where(x => match(x))) c.done = true;
        }

        static bool Ready(Coroutine c)
        {
            if (Time.frameCount <= c.yieldFrame) return false;
            switch (c.waitingOn)
            {
                case WaitForSeconds _: return Time.time + 1e-4f >= c.resumeTime;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                c.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
                if (y is WaitForEndOfFrame) c.endOfFrame = inFrame && !endOfFrame ? Time.frameCount : Time.frameCount + 1;
                return;
            }
        }
    }
}

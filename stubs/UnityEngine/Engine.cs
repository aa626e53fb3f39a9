// Stand-in for the Unity engine (not the real engine): the frame loop, messages, cloning and destruction; host API (not a Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static Action<string> BuildScene;
        public static Func<string, bool> CanBuildScene;
        public static int Frame;
        public static bool QuitRequested;

        internal static readonly List<GameObject> objects = new List<GameObject>();       // creation order
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // creation order
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static string activeScene = "", pendingScene;
        internal static AsyncOperation pendingAsync;
        static int defer; // > 0 while a scene is built or a clone is assembled: no Awake/OnEnable yet
        static bool inStep;
        static GameObject prefabRoot;
        static HashSet<long> touching = new HashSet<long>();

        /// <summary>
        /// Unlike Unity's player loop, a Step sends only Start, Update and LateUpdate (no
        /// FixedUpdate), and each Step counts as one 1/60 s frame whatever time really passed.
        /// </summary>
        public static void Step()
        {
            inStep = true;
            try
            {
                for (int i = 0; i < behaviours.Count; i++)
                {
                    var b = behaviours[i];
                    if (b.m_Live && !b.m_Started && !b.m_Dead) { b.m_Started = true; Call(b, "Start"); }
                }
                foreach (var b in behaviours.ToArray()) if (b.m_Live && b.m_Started) Call(b, "Update");
                PhysicsStep();
                foreach (var b in behaviours.ToArray()) if (b.m_Live && b.m_Started) Call(b, "LateUpdate");
                while (destroyQueue.Count > 0)
                {
                    var batch = destroyQueue.ToArray();
                    destroyQueue.Clear();
                    foreach (var o in batch) if (o is GameObject g) Kill(g); else if (o is Component c) KillComponent(c);
                }
                Compact();
                if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadNow(s); }
                var op = pendingAsync;
                if (op != null)
                {
                    // Progress rises by 0.45 a Step, so from 0 it reaches 0.9 after two Steps, and
                    // the scene loads on the first later Step that finds allowSceneActivation set;
                    // in Unity progress follows the real load.
                    if (op.progress < 0.9f) op.progress = Math.Min(0.9f, op.progress + 0.45f);
                    else if (op.allowSceneActivation) { pendingAsync = null; LoadNow(op.scene); op.progress = 1; }
                }
                Time.time += Time.deltaTime;
                Time.unscaledTime += 1 / 60f;
                Frame++;
                Input.EndFrame();
            }
            finally { inStep = false; }
        }

        public static void Send(string message, object arg)
        {
            foreach (var b in behaviours.ToArray()) if (b.m_Live) Call(b, message, arg);
        }

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (!g.m_Dead && g.transform.m_Parent == null) Kill(g);
            objects.Clear(); behaviours.Clear(); destroyQueue.Clear(); touching.Clear();
            Resources.cache.Clear();
            prefabRoot = null; pendingScene = null; pendingAsync = null; activeScene = "";
            defer = 0; Frame = 0; QuitRequested = false;
            Time.time = Time.unscaledTime = 0; Time.timeScale = 1;
            Physics.gravity = new Vector3(0, -9.81f, 0);
            Input.SetKeys(new KeyCode[0]); Input.EndFrame();
        }

        // An inactive root kept across loads: what sits under it is a prefab.
        internal static GameObject PrefabRoot
        {
            get
            {
                if (!prefabRoot) { prefabRoot = new GameObject("Prefabs") { m_Keep = true }; prefabRoot.SetActive(false); }
                return prefabRoot;
            }
        }

        internal static void LoadScene(string name)
        {
            if (inStep) pendingScene = name; else LoadNow(name);
        }

        static void LoadNow(string name)
        {
            foreach (var g in objects.ToArray()) if (!g.m_Dead && g.transform.m_Parent == null && !g.m_Keep) Kill(g);
            Compact();
            activeScene = name;
            defer++;
            try { BuildScene?.Invoke(name); }
            finally { defer--; }
            // As when Unity loads a scene file: the new objects wake up in creation order.
            foreach (var b in behaviours.ToArray()) Refresh(b);
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's state.
        internal static void Refresh(MonoBehaviour b)
        {
            if (defer > 0 || b.m_Dead) return;
            if (!b.m_Awoken && b.gameObject.activeInHierarchy) { b.m_Awoken = true; Call(b, "Awake"); }
            bool want = !b.m_Dead && b.m_Enabled && b.gameObject.activeInHierarchy;
            if (want && !b.m_Live) { b.m_Live = true; Call(b, "OnEnable"); }
            else if (!want && b.m_Live) { b.m_Live = false; Call(b, "OnDisable"); }
        }

        internal static void RefreshTree(GameObject g)
        {
            if (defer > 0) return;
            foreach (var c in g.m_Components.ToArray()) if (c is MonoBehaviour b) Refresh(b);
            foreach (var ch in g.transform.m_Children.ToArray()) RefreshTree(ch.gameObject);
        }

        static readonly Dictionary<(Type, string), (MethodInfo, bool)> methods = new Dictionary<(Type, string), (MethodInfo, bool)>();

        // Finds a message by name on the type or its bases, private ones included (bool: takes an argument).
        static (MethodInfo, bool) Message(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            MethodInfo m = null;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1);
            return methods[(type, name)] = (m, m != null && m.GetParameters().Length == 1);
        }

        // Like Unity, an exception in a message is logged and the frame goes on.
        internal static void Call(MonoBehaviour b, string message, object arg = null)
        {
            var (m, withArg) = Message(b.GetType(), message);
            if (m == null) return;
            try { m.Invoke(b, withArg ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Console.WriteLine("Exception in " + b.GetType().Name + "." + message + ": " + e.InnerException); }
        }

        // Physics messages also reach disabled behaviours, as in Unity.
        internal static void SendTo(GameObject g, string message, object arg)
        {
            foreach (var c in g.m_Components.ToArray()) if (c is MonoBehaviour b && b.m_Awoken && !b.m_Dead) Call(b, message, arg);
        }

        static void Kill(GameObject g)
        {
            var tree = new List<GameObject>();
            Collect(g, tree);
            foreach (var o in tree) foreach (var c in o.m_Components.ToArray())
                    if (c is MonoBehaviour b && b.m_Live) { b.m_Live = false; Call(b, "OnDisable"); }
            foreach (var o in tree) foreach (var c in o.m_Components.ToArray())
                    if (c is MonoBehaviour b && b.m_Awoken && !b.m_Dead) Call(b, "OnDestroy");
            foreach (var o in tree) { o.m_Dead = true; foreach (var c in o.m_Components) c.m_Dead = true; }
            g.transform.m_Parent?.m_Children.Remove(g.transform);
        }

        static void Collect(GameObject g, List<GameObject> into)
        {
            if (g.m_Dead) return;
            into.Add(g);
            foreach (var ch in g.transform.m_Children) Collect(ch.gameObject, into);
        }

        static void KillComponent(Component c)
        {
            if (c.m_Dead || c is Transform) return;
            if (c is MonoBehaviour b)
            {
                if (b.m_Live) { b.m_Live = false; Call(b, "OnDisable"); }
                if (b.m_Awoken) Call(b, "OnDestroy");
            }
            c.m_Dead = true;
            c.gameObject.m_Components.Remove(c);
        }

        static void Compact() { objects.RemoveAll(g => g.m_Dead); behaviours.RemoveAll(b => b.m_Dead); }

        // Instantiate: copies the tree, then the serialized fields (references into the tree point at the copies).
        internal static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
        {
            map = map ?? new Dictionary<Object, Object>();
            GameObject root;
            defer++;
            try
            {
                root = CloneTree(original, null, map);
                root.name = original.name + "(Clone)";
                foreach (var pair in map.ToArray())
                {
                    if (!(pair.Key is Component src) || src is Transform) continue;
                    if (src is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
                    CopyFields(src, pair.Value, map, 0);
                    if (src is Behaviour sb) ((Behaviour)pair.Value).m_Enabled = sb.m_Enabled;
                    if (pair.Value is ISerializationCallbackReceiver d) d.OnAfterDeserialize();
                }
            }
            finally { defer--; }
            RefreshTree(root);
            return root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { m_Active = src.m_Active };
            if (src.transform is RectTransform sr)
            {
                var r = (RectTransform)g.transform;
                r.anchorMin = sr.anchorMin; r.anchorMax = sr.anchorMax; r.offsetMin = sr.offsetMin; r.offsetMax = sr.offsetMax;
                r.pivot = sr.pivot; r.sizeDelta = sr.sizeDelta; r.anchoredPosition = sr.anchoredPosition;
            }
            var t = g.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            t.m_Parent = parent;
            parent?.m_Children.Add(t);
            map[src] = g;
            map[src.transform] = t;
            foreach (var c in src.m_Components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(copy);
                map[c] = copy;
            }
            foreach (var ch in src.transform.m_Children.ToArray()) CloneTree(ch.gameObject, t, map);
            return g;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(object) };

        // Fields a copy carries: what Unity serializes for game types; all state (but delegates) for engine types.
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !engineBases.Contains(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine ? IsDelegates(fi.FieldType)
                        : fi.IsNotSerialized || !(fi.IsPublic || fi.IsDefined(typeof(SerializeField), false)) || !Serializable(fi.FieldType)) continue;
                    list.Add(fi);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsDelegates(Type t) => typeof(Delegate).IsAssignableFrom(t)
            || t.IsArray && IsDelegates(t.GetElementType()) || t.IsGenericType && t.GetGenericArguments().Any(IsDelegates);

        static bool Serializable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Engine value classes (UnityEvent, AnimationCurve...) count as serializable, as in Unity.
            return t.IsClass && (t.IsSerializable || t.Assembly == typeof(Object).Assembly) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth), i);
                    return na;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Copy(e, map, depth));
                return nl;
            }
            // A [Serializable] class is copied by value, as Unity's serializer does (to its depth limit of 10).
            if (depth < 10 && Serializable(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var n = Activator.CreateInstance(t, true);
                if (v is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
                CopyFields(v, n, map, depth + 1);
                if (n is ISerializationCallbackReceiver d) d.OnAfterDeserialize();
                return n;
            }
            return v;
        }

        /// <summary>
        /// Only detects overlaps: nothing is moved or pushed apart, and only the Enter messages are
        /// sent, with an empty Collision2D, whereas Unity also sends Stay and Exit messages and
        /// resolves contacts.
        /// </summary>
        static void PhysicsStep()
        {
            float dt = Time.deltaTime;
            var live = objects.Where(g => !g.m_Dead && g.activeInHierarchy).ToArray();
            var cols = live.SelectMany(g => g.m_Components.OfType<Collider2D>()).Where(c => c.enabled).ToList();
            foreach (var ps in live.SelectMany(g => g.m_Components.OfType<ParticleSystem>()).ToArray())
            {
                if (ps.m_Dead || !ps.gameObject.activeInHierarchy) continue;
                foreach (var hit in ps.Simulate(dt, cols))
                    if (!hit.m_Dead) SendTo(hit, "OnParticleCollision", ps.gameObject);
                cols.RemoveAll(c => c.m_Dead || !c.enabled || !c.gameObject.activeInHierarchy);
            }
            var now = new HashSet<long>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (a.transform.root == b.transform.root || !a.Overlaps(b)) continue;
                    long key = ((long)a.m_Id << 32) | (uint)b.m_Id;
                    now.Add(key);
                    if (touching.Contains(key)) continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        SendTo(a.gameObject, "OnTriggerEnter2D", b);
                        SendTo(b.gameObject, "OnTriggerEnter2D", a);
                    }
                    else
                    {
                        SendTo(a.gameObject, "OnCollisionEnter2D", new Collision2D());
                        SendTo(b.gameObject, "OnCollisionEnter2D", new Collision2D());
                    }
                }
            touching = now;
        }
    }
}

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1;
        /// <summary>
        /// Fixed at one sixtieth of a second times timeScale, e.g. 1/120 at timeScale 0.5, where
        /// Unity measures the real time since the last frame.
        /// </summary>
        public static float deltaTime => timeScale / 60f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }
}

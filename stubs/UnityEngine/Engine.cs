// Stand-in for the Unity engine: the player loop (scenes, messages, coroutines, frames, cloning) and the host API that drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Host API: register scenes and resources, build prefabs, boot, and drive frames of 0.02 s.</summary>
    public static class Engine
    {
        /// <summary>
        /// Every frame lasts exactly this long, and Time.deltaTime and Time.fixedDeltaTime both
        /// read it. Unity measures deltaTime anew each frame and runs fixed steps on a clock of
        /// their own.
        /// </summary>
        internal const float Step = 0.02f;

        internal sealed class SceneData
        {
            static int nextHandle;
            public readonly int handle = ++nextHandle;
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        static readonly List<(string name, Action build)> registered = new List<(string, Action)>();
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static SceneData activeScene;
        internal static SceneData ddolScene = NewDdol();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        static readonly List<Action> pendingSceneOps = new List<Action>();
        static HashSet<(int, int)> overlaps = new HashSet<(int, int)>();
        static bool building;
        static SceneData buildTarget;
        static List<Component> wakeList;
        static bool inEndOfFrame;
        internal static long frameCount;
        internal static double time;

        static SceneData NewDdol() => new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };

        // ---------------------------------------------------------------- host API

        /// <summary>Forget every scene, object, registration, resource, coroutine, input and record; time back to 0.</summary>
        public static void Reset()
        {
            foreach (var g in objects) g.destroyed = true;
            foreach (var c in components) c.destroyed = true;
            foreach (var c in coroutines) c.done = true;
            objects.Clear(); components.Clear(); coroutines.Clear();
            destroyQueue.Clear(); pendingSceneOps.Clear(); overlaps.Clear();
            registered.Clear(); Resources.assets.Clear();
            loadedScenes.Clear(); activeScene = null; ddolScene = NewDdol();
            building = false; buildTarget = null; wakeList = null; inEndOfFrame = false;
            frameCount = 0; time = 0;
            Input.ResetState(); Screen.ResetState();
            AndroidJavaObject.vibrations.Clear();
            Analytics.AnalyticsEvent.sent.Clear();
            SceneManager.ClearHandlers();
            Random.Reset();
        }

        /// <summary>Register a scene builder; the build index is the order of registration.</summary>
        public static void RegisterScene(string name, Action build) => registered.Add((name, build));

        public static void RegisterResource(string name, Object asset) => Resources.assets[name] = asset;

        /// <summary>Runs build with no messages; what it creates belongs to no scene (a prefab, for Instantiate).</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            var saved = (building, buildTarget, wakeList);
            building = true; buildTarget = null; wakeList = null;
            try { return build(); }
            finally { (building, buildTarget, wakeList) = saved; }
        }

        /// <summary>Loads build index 0 in Single mode right away, as the player does at start.</summary>
        public static void Boot() => LoadNow(0, LoadSceneMode.Single);

        /// <summary>One frame of 0.02 s.</summary>
        public static void Frame()
        {
            frameCount++;
            time = frameCount * (double)Step;

            var ops = pendingSceneOps.ToArray();
            pendingSceneOps.Clear();
            foreach (var op in ops) op();

            // Coroutines that yield WaitForFixedUpdate resume once per frame here, and no
            // FixedUpdate message is ever sent to behaviours. Unity calls FixedUpdate and resumes
            // these coroutines on each fixed step, which may happen zero, one or several times in
            // a frame.
            RunCoroutines(c => c.wait is WaitForFixedUpdate);
            RunStarts();
            foreach (var mb in Behaviours()) if (mb.started && Runs(mb)) Send(mb, "Update");
            RunCoroutines(MainPhaseReady);
            foreach (var mb in Behaviours()) if (mb.started && Runs(mb)) Send(mb, "LateUpdate");
            // Trigger contacts are found once per frame, after LateUpdate, whereas Unity steps 2D
            // physics in the fixed update before Update.
            Triggers();
            foreach (var c in components.ToArray())
            {
                if (c.destroyed || !c.go.activeInHierarchy) continue;
                // Animators advance after LateUpdate here. Unity evaluates animation between
                // Update and LateUpdate, so a value that LateUpdate sets over an animated one can
                // be overwritten here but not in Unity.
                if (c is Animator a) { if (a.enabled) a.Advance(Step); }
                else if (c is Video.VideoPlayer v) v.Tick();
            }
            inEndOfFrame = true;
            RunCoroutines(c => c.wait is WaitForEndOfFrame);
            inEndOfFrame = false;
            ProcessDestroyQueue();
            Input.EndFrame();
        }

        /// <summary>Frame() until that much time has passed.</summary>
        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / Step - 1e-4);
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>OnApplicationPause(paused) on every MonoBehaviour in loaded scenes.</summary>
        public static void Pause(bool paused) { foreach (var mb in Behaviours()) if (mb.awoken) Send(mb, "OnApplicationPause", paused); }

        /// <summary>OnApplicationQuit on every MonoBehaviour in loaded scenes.</summary>
        public static void Quit() { foreach (var mb in Behaviours()) if (mb.awoken) Send(mb, "OnApplicationQuit"); }

        /// <summary>Button: onClick (if interactable and active); Toggle: flips isOn; else OnPointerClick on its IPointerClickHandler components.</summary>
        public static void Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return;
            try
            {
                var button = go.GetComponent<UI.Button>();
                if (button != null) { if (button.interactable && button.enabled) button.onClick.Invoke(); return; }
                var toggle = go.GetComponent<UI.Toggle>();
                if (toggle != null) { if (toggle.interactable && toggle.enabled) toggle.isOn = !toggle.isOn; return; }
                foreach (var h in go.GetComponents<EventSystems.IPointerClickHandler>())
                    h.OnPointerClick(new EventSystems.PointerEventData(null));
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Every live GameObject in loaded scenes (active or not), in creation order.</summary>
        public static IEnumerable<GameObject> AllObjects() => LiveObjects().ToList();

        // ---------------------------------------------------------------- objects

        internal static bool Loaded(SceneData s) => s != null && s.loaded;

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed && Loaded(g.sceneData));

        internal static void RegisterObject(GameObject g)
        {
            objects.Add(g);
            g.sceneData = building ? buildTarget : activeScene;
        }

        internal static void AttachComponent(GameObject g, Component c)
        {
            c.go = g;
            g.comps.Add(c);
            components.Add(c);
        }

        internal static void ComponentAdded(Component c)
        {
            if (building) { if (buildTarget != null) wakeList.Add(c); return; }
            if (c.go.activeInHierarchy) Wake(c);
        }

        internal static RectTransform ReplaceTransform(GameObject g)
        {
            var old = g.transform;
            var rt = new RectTransform { lp = old.lp, lr = old.lr, ls = old.ls, _parent = old._parent };
            rt.children.AddRange(old.children);
            foreach (var ch in rt.children) ch._parent = rt;
            if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = rt;
            rt.go = g;
            g.comps[0] = rt;
            int i = components.IndexOf(old);
            if (i >= 0) components[i] = rt; else components.Add(rt);
            old.destroyed = true;
            return rt;
        }

        internal static void MoveToScene(GameObject g, SceneData s)
        {
            foreach (var x in g.SelfAndDescendants(true)) x.sceneData = s;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            if (type == typeof(GameObject)) return LiveObjects().Where(g => g.activeInHierarchy).Cast<Object>().ToList();
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && c.go.activeInHierarchy).Cast<Object>().ToList();
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            components.OfType<MonoBehaviour>().Where(mb => !mb.destroyed && mb.go.activeInHierarchy).ToList();

        static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.go.activeInHierarchy;

        internal static void Wake(Component c)
        {
            if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
        }

        /// <summary>
        /// Activation here only resets animators and sends Awake, through Wake, to behaviours not
        /// yet awoken. No OnEnable is sent, whereas Unity sends OnEnable to each enabled behaviour
        /// that becomes active in the hierarchy.
        /// </summary>
        internal static void Activated(GameObject g)
        {
            foreach (var x in g.SelfAndDescendants(false).ToList())
            {
                foreach (var c in x.comps.ToArray())
                {
                    if (!x.activeInHierarchy) break;
                    if (c is Animator a) a.ResetToDefault();
                    if (!building) Wake(c);
                }
            }
        }

        /// <summary>
        /// Deactivation here only stops the coroutines of the object and its descendants. Unity
        /// also sends OnDisable to each enabled behaviour that stops being active.
        /// </summary>
        internal static void Deactivated(GameObject g)
        {
            foreach (var x in g.SelfAndDescendants(true).ToList())
                foreach (var c in x.comps)
                    if (c is MonoBehaviour mb) StopCoroutines(mb);
        }

        static void RunStarts()
        {
            foreach (var mb in Behaviours())
                if (mb.awoken && !mb.started && Runs(mb))
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
        }

        // ---------------------------------------------------------------- messages

        static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo FindMessage(Type t, string name, int argc)
        {
            if (messageCache.TryGetValue((t, name, argc), out var found)) return found;
            for (var ty = t; found == null && ty != null && ty != typeof(MonoBehaviour) && ty != typeof(object); ty = ty.BaseType)
                foreach (var m in ty.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
            messageCache[(t, name, argc)] = found;
            return found;
        }

        internal static bool HasMessage(MonoBehaviour mb, string name) => FindMessage(mb.GetType(), name, 0) != null;

        /// <summary>Calls a message method by name (public or not, on the class or a base); exceptions are logged.</summary>
        internal static void Send(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindMessage(mb.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, args);
                if (r is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void SendToObject(GameObject g, string name, params object[] args)
        {
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Send(mb, name, args);
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            StepCoroutine(c);
            return c;
        }

        static void StepCoroutine(Coroutine c)
        {
            if (c.done) return;
            if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; return; }
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); Finish(c); return; }
            if (c.done) return; // stopped from inside its own step
            if (!more) { Finish(c); return; }
            object y = c.routine.Current;
            c.resumeFrame = frameCount + 1;
            if (y is IEnumerator nested)
            {
                var inner = c.owner.StartCoroutine(nested);
                y = inner;
            }
            c.wait = y;
            switch (y)
            {
                case Coroutine inner:
                    if (inner.done) c.wait = null; else inner.waiters.Add(c);
                    break;
                case WaitForSeconds _:
                    c.waitStart = time;
                    break;
                case WaitForEndOfFrame _:
                    c.resumeFrame = inEndOfFrame ? frameCount + 1 : frameCount;
                    break;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            var waiters = c.waiters.ToArray();
            c.waiters.Clear();
            foreach (var w in waiters)
                if (!w.done && ReferenceEquals(w.wait, c)) StepCoroutine(w);
        }

        static bool MainPhaseReady(Coroutine c)
        {
            switch (c.wait)
            {
                case null: return true;
                case WaitForFixedUpdate _: return false;
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds w: return time + 1e-6 >= c.waitStart + w.seconds;
                case AsyncOperation op: return op.isDone;
                case Coroutine _: return false; // resumed by Finish when the inner one ends; a stopped inner one leaves it waiting
                default: return true;
            }
        }

        static void RunCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.resumeFrame <= frameCount && ready(c)) StepCoroutine(c);
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutine(Coroutine c) => c.done = true;

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in coroutines) if (c.owner == owner && ReferenceEquals(c.routine, routine)) c.done = true;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines) if (ReferenceEquals(c.owner, owner)) c.done = true;
        }

        // ---------------------------------------------------------------- destruction

        internal static void QueueDestroy(Object o, float t) => destroyQueue.Add((o, time + t));

        static void ProcessDestroyQueue()
        {
            var due = destroyQueue.Where(d => d.at <= time + 1e-6).ToList();
            destroyQueue.RemoveAll(d => d.at <= time + 1e-6);
            foreach (var d in due) if (!d.obj.destroyed) DestroyNow(d.obj);
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            switch (o)
            {
                case GameObject g:
                    {
                        // Destroying a GameObject sends OnDestroy to its awoken behaviours but no
                        // OnDisable first. Unity sends OnDisable to enabled, active behaviours
                        // before their OnDestroy.
                        var all = g.SelfAndDescendants(true).ToList();
                        foreach (var x in all) foreach (var c in x.comps) if (c is MonoBehaviour mb) StopCoroutines(mb);
                        foreach (var x in all)
                            foreach (var c in x.comps.ToArray())
                                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
                        foreach (var x in all) { x.destroyed = true; foreach (var c in x.comps) c.destroyed = true; }
                        g.transform._parent?.children.Remove(g.transform);
                        break;
                    }
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component comp:
                    {
                        if (comp is MonoBehaviour mb) { StopCoroutines(mb); if (mb.awoken) Send(mb, "OnDestroy"); }
                        comp.destroyed = true;
                        comp.go.comps.Remove(comp);
                        break;
                    }
                default:
                    o.destroyed = true;
                    break;
            }
        }

        // ---------------------------------------------------------------- scenes

        internal static int IndexOf(string name) => registered.FindIndex(r => r.name == name);

        internal static AsyncOperation RequestLoad(int index, LoadSceneMode mode)
        {
            if (index < 0 || index >= registered.Count)
            {
                Debug.LogError($"Scene with build index {index} couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            pendingSceneOps.Add(() => { LoadNow(index, mode); op.Complete(); });
            return op;
        }

        internal static AsyncOperation RequestUnload(SceneData s)
        {
            if (!Loaded(s)) { Debug.LogError("Scene to unload is invalid"); return null; }
            var op = new AsyncOperation();
            pendingSceneOps.Add(() => { UnloadNow(s); op.Complete(); });
            return op;
        }

        static void DestroySceneObjects(SceneData s)
        {
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.sceneData == s && g.transform.parent == null) DestroyNow(g);
            foreach (var g in objects) if (g.sceneData == s && !g.destroyed) DestroyNow(g);
        }

        static void UnloadNow(SceneData s)
        {
            if (!Loaded(s)) return;
            DestroySceneObjects(s);
            s.loaded = false;
            loadedScenes.Remove(s);
            if (activeScene == s) activeScene = loadedScenes.FirstOrDefault();
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        static void LoadNow(int index, LoadSceneMode mode)
        {
            var (name, build) = registered[index];
            var old = activeScene;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in loadedScenes.ToArray())
                {
                    DestroySceneObjects(s);
                    s.loaded = false;
                }
                loadedScenes.Clear();
                destroyQueue.RemoveAll(d => d.obj.destroyed);
                objects.RemoveAll(g => g.destroyed);
                components.RemoveAll(c => c.destroyed);
            }
            var scene = new SceneData { name = name, buildIndex = index, loaded = true };
            loadedScenes.Add(scene);
            if (mode == LoadSceneMode.Single) activeScene = scene;

            var saved = (building, buildTarget, wakeList);
            var woken = new List<Component>();
            building = true; buildTarget = scene; wakeList = woken;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { (building, buildTarget, wakeList) = saved; }

            foreach (var c in woken)
                if (!c.destroyed && c.go.activeInHierarchy) Wake(c);

            if (mode == LoadSceneMode.Single) SceneManager.RaiseActiveSceneChanged(new Scene(old), new Scene(scene));
            SceneManager.RaiseLoaded(new Scene(scene), mode);
        }

        // ---------------------------------------------------------------- physics 2D triggers

        static void Triggers()
        {
            // Any two colliders on different objects are tested here when at least one of them is
            // a trigger. There is no Rigidbody2D or layer check. Unity needs a Rigidbody2D on at
            // least one side and honours the layer collision matrix.
            var cols = components.OfType<Collider2D>().Where(c => !c.destroyed && c.enabled && c.go.activeInHierarchy).ToList();
            var now = new HashSet<(int, int)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (a.go == b.go || (!a.isTrigger && !b.isTrigger)) continue;
                    var (amin, amax) = a.Bounds();
                    var (bmin, bmax) = b.Bounds();
                    if (amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y)
                    {
                        var key = (Math.Min(a.instanceId, b.instanceId), Math.Max(a.instanceId, b.instanceId));
                        now.Add(key);
                        if (!overlaps.Contains(key)) entered.Add((a, b));
                    }
                }
            overlaps = now;
            // Only OnTriggerEnter2D is ever sent, once on the frame a pair starts to overlap.
            // Unity also sends OnTriggerStay2D while a pair overlaps and OnTriggerExit2D when it
            // separates.
            foreach (var (a, b) in entered)
            {
                if (a.destroyed || b.destroyed) continue;
                SendToObject(a.go, "OnTriggerEnter2D", b);
                if (!a.destroyed && !b.destroyed) SendToObject(b.go, "OnTriggerEnter2D", a);
            }
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, original.GetType(), map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var pairs = new List<(Component from, Component to)>();
            var clones = new List<GameObject>();
            GameObject CloneTree(GameObject g, Transform into)
            {
                var n = g.transform is RectTransform ? new GameObject(g.name, typeof(RectTransform)) : new GameObject(g.name);
                clones.Add(n);
                map[g] = n;
                n.tag = g.tag;
                if (!g.activeSelf) n.SetActiveSilently(false);
                map[g.transform] = n.transform;
                pairs.Add((g.transform, n.transform));
                foreach (var c in g.comps.Skip(1))
                {
                    if (c.destroyed) continue;
                    var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    AttachComponent(n, nc);
                    map[c] = nc;
                    pairs.Add((c, nc));
                }
                if (into != null) { n.transform._parent = into; into.children.Add(n.transform); }
                foreach (var ch in g.transform.children.ToArray()) CloneTree(ch.gameObject, n.transform);
                return n;
            }
            var root = CloneTree(src, null);

            foreach (var (from, to) in pairs)
            {
                if (from is Transform ft)
                {
                    var tt = (Transform)to;
                    tt.lp = ft.lp; tt.lr = ft.lr; tt.ls = ft.ls;
                }
                if (from is Behaviour fb) ((Behaviour)to).SetEnabledSilently(fb.enabled);
                CopyFields(from, to, from.GetType(), map);
                if (to is Animator an) an.ResetToDefault();
            }

            var scene = parent != null ? parent.gameObject.sceneData : (building ? buildTarget : activeScene);
            foreach (var g in clones) g.sceneData = scene;
            if (parent != null)
            {
                root.transform._parent = parent;
                parent.children.Add(root.transform);
                if (worldSpace)
                {
                    root.transform.position = src.transform.position;
                    root.transform.rotation = src.transform.rotation;
                }
            }
            else if (src.transform.parent != null)
            {
                root.transform.lp = src.transform.position;
                root.transform.lr = src.transform.rotation;
            }
            if (pos.HasValue) root.transform.position = pos.Value;
            if (rot.HasValue) root.transform.rotation = rot.Value;
            root.name = src.name + "(Clone)";

            if (building) { if (buildTarget != null) wakeList.AddRange(pairs.Select(p => p.to)); }
            else if (Loaded(scene))
            {
                foreach (var g in clones)
                    foreach (var c in g.comps.ToArray())
                        if (!c.destroyed && g.activeInHierarchy) Wake(c);
            }
            return map[original];
        }

        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(object) };
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] CopyableFields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            // On Instantiate, every instance field not marked NonSerialized is copied, including
            // private fields without SerializeField and readonly fields. Unity copies only
            // serialized fields, so in Unity such fields keep the values the new object was built
            // with.
            for (var ty = t; ty != null && !engineBases.Contains(ty); ty = ty.BaseType)
                foreach (var fi in ty.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!fi.IsDefined(typeof(NonSerializedAttribute), false)) list.Add(fi);
            return fieldCache[t] = list.ToArray();
        }

        static void CopyFields(object from, object to, Type t, Dictionary<Object, Object> map)
        {
            foreach (var f in CopyableFields(t))
                f.SetValue(to, MapValue(f.GetValue(from), f.GetValue(to), map));
        }

        static object MapValue(object v, object current, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return current;
                case Events.UnityEventBase ev: return ev.CloneRemapped(x => x is Object xo && map.TryGetValue(xo, out var xm) ? xm : x);
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (v is Array a)
            {
                // A multidimensional array is copied here by a shallow clone, with no remapping of
                // the objects it holds. Unity does not serialize such arrays at all.
                if (a.Rank != 1) return a.Clone();
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(MapValue(a.GetValue(i), null, map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(MapValue(x, null, map));
                return l;
            }
            // Dictionaries are copied entry by entry here, with keys and values remapped to their
            // clones. Unity does not serialize dictionaries, so in Unity a clone keeps the
            // dictionary its own initializer made.
            if (v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) nd[MapValue(e.Key, null, map)] = MapValue(e.Value, null, map);
                return nd;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var copy = Activator.CreateInstance(t, true);
                CopyPlain(v, copy, map);
                return copy;
            }
            return current ?? v;
        }

        static void CopyPlain(object from, object to, Dictionary<Object, Object> map)
        {
            for (var ty = from.GetType(); ty != null && ty != typeof(object); ty = ty.BaseType)
                foreach (var f in ty.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(to, MapValue(f.GetValue(from), f.GetValue(to), map));
        }
    }
}

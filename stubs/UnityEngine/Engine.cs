// Stand-in for the Unity player loop. Not a Unity type: the host (example/) drives it. It keeps
// the scene's objects, calls the lifecycle messages by name as Unity does (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), runs coroutines and Invoke, advances
// simulated time by a fixed step each frame, destroys objects at the end of the frame and loads
// scenes through the host's builder. Exceptions thrown by handlers are logged and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static bool building;
        static int sceneToLoad = -1;
        static float physicsTime;

        /// <summary>Builds scene n (the host's scene builder); set by the host.</summary>
        public static Action<int> sceneBuilder;
        /// <summary>Where the stand-ins report what they were asked; the console unless the host says otherwise.</summary>
        public static Action<string> output = Console.WriteLine;
        public static void Report(string line) => output(line);

        /// <summary>Ends every object, including those kept across loads, and resets time.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            Time.time = 0; Time.frameCount = 0; physicsTime = 0; sceneToLoad = -1;
            Physics.Reset();
            Input.Reset();
        }

        /// <summary>Objects made between BeginBuild and EndBuild wake up together at EndBuild, after
        /// their fields are set, as a loaded scene does.</summary>
        public static void BeginBuild() { building = true; }
        public static void EndBuild()
        {
            building = false;
            foreach (var go in objects.ToList())
                if (go.activeInHierarchy) foreach (var c in go.components.ToList()) Activate(c);
        }

        internal static void RequestLoad(int n) { sceneToLoad = n; }
        public static int activeSceneIndex { get; private set; } = -1;
        /// <summary>How many scenes have been loaded.</summary>
        public static int sceneLoads { get; private set; }

        /// <summary>Ends the current scene (keeping DontDestroyOnLoad objects) and builds scene n.</summary>
        public static void LoadSceneNow(int n)
        {
            sceneToLoad = -1;
            foreach (var go in objects.ToList())
                if (go.transform.parent == null && !go.keptOnLoad) DestroyNow(go);
            activeSceneIndex = n;
            sceneLoads++;
            BeginBuild();
            try { sceneBuilder?.Invoke(n); }
            finally { EndBuild(); }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (methodCache.TryGetValue((type, name, argCount), out var m)) return m;
            // The most derived declaration wins, private ones included.
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
            return methodCache[(type, name, argCount)] = m;
        }

        /// <summary>Calls a message method if the component has one; an exception is logged.</summary>
        internal static bool SendTo(MonoBehaviour mb, string name, object[] args = null, bool log = true)
        {
            args ??= Array.Empty<object>();
            var m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                for (int i = 0; i < args.Length; i++)
                    if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i]))
                        args[i] = Convert.ChangeType(args[i], ps[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
                var result = m.Invoke(mb, args);
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        /// <summary>Sends a message to every component of the object, disabled ones included.</summary>
        internal static void SendToAll(GameObject go, string name, params object[] args)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                if (!mb.destroyed) SendTo(mb, name, (object[])args.Clone());
        }

        /// <summary>Awake once, then OnEnable when enabled.</summary>
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                SendTo(mb, "Awake");
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabledValue) SendTo(mb, "OnEnable");
        }

        internal static void ApplyActivation(List<(GameObject go, bool wasActive)> before)
        {
            if (building) return;
            foreach (var (go, wasActive) in before)
            {
                if (go.destroyed || go.isPrefab) continue;
                bool now = go.activeInHierarchy;
                if (now == wasActive) continue;
                foreach (var c in go.components.ToList())
                {
                    if (now) Activate(c);
                    else if (c is MonoBehaviour mb && mb.awoken)
                    {
                        coroutines.RemoveAll(co => co.owner == mb);
                        if (mb.enabledValue) SendTo(mb, "OnDisable");
                    }
                }
            }
        }

        // ---- destroy and clone ----

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = go.transform.SelfAndDescendants().ToList();
                foreach (var t in all)
                    foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                        if (mb.awoken && mb.enabledValue && t.gameObject.activeInHierarchy) SendTo(mb, "OnDisable");
                foreach (var t in all)
                    foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                        if (mb.awoken) SendTo(mb, "OnDestroy");
                go.transform.parent?.children.Remove(go.transform);
                foreach (var t in all)
                {
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                    foreach (var c in t.gameObject.components) Forget(c);
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabledValue && mb.gameObject.activeInHierarchy) SendTo(mb, "OnDisable");
                    SendTo(mb, "OnDestroy");
                }
                c.gameObject.RemoveComponent(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                coroutines.RemoveAll(co => co.owner == mb);
                invokes.RemoveAll(i => i.target == mb);
            }
            Physics.Forget(c);
        }

        /// <summary>Copies the whole tree of the original with its components' serialized fields;
        /// references inside the tree point at the copies.</summary>
        internal static T Clone<T>(T original, Transform parent, bool placeInWorld, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return (T)(Object)copy;
            }
            var srcRoot = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var all = srcRoot.transform.SelfAndDescendants().ToList();
            bool wasBuilding = building;
            building = true;
            foreach (var t in all)
            {
                var src = t.gameObject;
                var dst = new GameObject(src.name, t is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
                { tag = src.tag, layer = src.layer };
                dst.activeSelfValue = src.activeSelfValue;
                map[src] = dst;
                map[t] = dst.transform;
                foreach (var c in src.components.Skip(1))
                {
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    dst.AddClonedComponent(cc);
                    map[c] = cc;
                }
            }
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            foreach (var t in all.Skip(1))
                ((Transform)map[t]).SetParent((Transform)map[t.parent], false);
            var root = (GameObject)map[srcRoot];
            root.name = srcRoot.name + "(Clone)";
            root.transform.SetParent(parent, false);
            if (placeInWorld) { root.transform.position = position; root.transform.rotation = rotation; }
            building = wasBuilding;
            if (!building && root.activeInHierarchy)
                foreach (var t in root.transform.SelfAndDescendants().ToList())
                    if (t.gameObject.activeInHierarchy) foreach (var c in t.gameObject.components.ToList()) Activate(c);
            return (T)map[original];
        }

        static readonly string stubAssembly = typeof(Engine).Assembly.FullName;

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The stand-ins' own components copy every field; the project's follow Unity's
                    // serialization rules.
                    bool serialized = t.Assembly.FullName == stubAssembly
                        ? f.FieldType != typeof(List<Transform>)
                        : (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly;
                    if (t == typeof(Behaviour) || t == typeof(MonoBehaviour)) serialized = f.Name == "enabledValue";
                    if (serialized) f.SetValue(dst, CloneValue(f.GetValue(src), map));
                }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null value stays null in this stub. Unity's serializer would give the copy an
                // empty string, an empty array or list, or a new instance of a Serializable class
                // in that field.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map), i);
                    return arr;
                case Events.UnityEventBase e: return e.CloneFor(map);
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CloneValue(item, map));
                return copy;
            }
            if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute)))
            {
                var copy = type.IsValueType ? v : typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive) f.SetValue(copy, CloneValue(f.GetValue(v), map));
                return copy;
            }
            // Any other object is shared with the original in this stub. Unity skips such a field,
            // so the copy keeps only what its own construction gave it.
            return v;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Runs the coroutine to its next wait; nested routines run at once.</summary>
        static void Step(Coroutine co)
        {
            co.wait = null;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (!moved) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine other when other.done || !coroutines.Contains(other): continue;
                    case WaitForSeconds w: co.resumeAt = Time.time + w.seconds; break;
                }
                co.wait = top.Current;
                co.frame = Time.frameCount;
                co.endOfFrame = co.wait is WaitForEndOfFrame && !inEndOfFrame;
                return;
            }
            Finish(co);
        }

        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Time.time >= co.resumeAt - 1e-5f && co.frame < Time.frameCount;
                case Coroutine other: return other.done || !coroutines.Contains(other);
                default: return co.frame < Time.frameCount;
            }
        }

        static bool inEndOfFrame;

        // ---- the frame ----

        /// <summary>One frame: starts, fixed steps with physics, Update, Invoke, coroutines,
        /// LateUpdate, end of frame, destroys, scene load.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            CallStarts();
            physicsTime += Time.deltaTime;
            while (physicsTime >= Time.fixedDeltaTime - 1e-6f)
            {
                physicsTime -= Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                if (Physics.autoSimulation) Physics.Step(Time.fixedDeltaTime);
            }
            Broadcast("Update");
            foreach (var inv in invokes.Where(i => i.time <= Time.time + 1e-5f).ToList())
            {
                invokes.Remove(inv);
                if (!inv.target.destroyed) SendTo(inv.target, inv.method);
            }
            foreach (var co in coroutines.ToList())
                if (coroutines.Contains(co) && Ready(co)) Step(co);
            Broadcast("LateUpdate");
            inEndOfFrame = true;
            foreach (var co in coroutines.ToList())
                if (coroutines.Contains(co) && co.wait is WaitForEndOfFrame && (co.endOfFrame || co.frame < Time.frameCount)) Step(co);
            inEndOfFrame = false;
            foreach (var obj in pendingDestroy.ToList()) DestroyNow(obj);
            pendingDestroy.Clear();
            Input.EndFrame();
            if (sceneToLoad >= 0) LoadSceneNow(sceneToLoad);
        }

        /// <summary>Runs frames for the given simulated seconds.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 1e-5f) Frame();
        }

        /// <summary>Runs frames until the condition holds or the simulated seconds run out.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end) return false;
                Frame();
            }
            return true;
        }

        static void CallStarts()
        {
            foreach (var mb in behaviours.ToList())
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    SendTo(mb, "Start");
                }
        }

        static void Broadcast(string message)
        {
            CallStarts();
            foreach (var mb in behaviours.ToList())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) SendTo(mb, message);
        }

        // ---- host input ----

        /// <summary>A click: a button's onClick when it can be pressed, else OnMouseDown on an object
        /// with a collider. Returns false when nothing took it.</summary>
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var button = go.GetComponent<UI.Button>();
            if (button != null)
            {
                if (!button.IsInteractable() || !button.isActiveAndEnabled) return false;
                Guard(() => button.onClick.Invoke());
                return true;
            }
            if (go.GetComponent<Collider>() == null) return false;
            SendToAll(go, "OnMouseDown");
            return true;
        }

        static GameObject hovered;
        /// <summary>The pointer enters the object and leaves the one it was over.</summary>
        public static void Hover(GameObject go)
        {
            if (hovered) SendToAll(hovered, "OnMouseExit");
            hovered = go;
            if (go) SendToAll(go, "OnMouseEnter");
        }

        /// <summary>The application gains or loses focus.</summary>
        public static void Focus(bool focus)
        {
            foreach (var mb in behaviours.ToList())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) SendTo(mb, "OnApplicationFocus", new object[] { focus });
        }

        /// <summary>Runs host-side code as an event handler: an exception is logged.</summary>
        public static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static IEnumerable<GameObject> AllObjects => objects.Where(o => !o.destroyed);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int frame;
        internal bool done, endOfFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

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

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>The fixed simulated length of every frame.</summary>
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }
}

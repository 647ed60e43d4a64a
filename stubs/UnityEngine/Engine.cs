// Stand-in for the Unity engine (no rendering): the frame loop, the script life cycle (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, Destroy, Time and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEngine.TestRunner")]

namespace UnityEngine
{
    /// <summary>The host's side of the engine: it runs the frames.</summary>
    public static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour target, MethodInfo method, float time)> invokes = new List<(MonoBehaviour, MethodInfo, float)>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<Type, Callbacks> callbacks = new Dictionary<Type, Callbacks>();
        private static string pendingScene;

        internal static long frameCount;

        public static bool QuitRequested { get; internal set; }
        public static int ExceptionCount { get; private set; }
        public static IEnumerable<GameObject> RootObjects => AllObjects.Where(go => go.transform.parentTransform is null);
        internal static IEnumerable<GameObject> AllObjects => objects.Where(go => !go.destroyed);

        public static void Frame()
        {
            LoadPendingScene();
            foreach (var b in behaviours.ToArray())
            {
                if (!b.live || b.started) continue;
                b.started = true;
                Call(b, For(b).Start);
            }
            Physics.UpdateTriggers();
            RunCoroutines(Phase.FixedUpdate);
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started) Call(b, For(b).Update);
            foreach (var invoke in invokes.Where(i => i.time <= Time.time + 1e-4f).ToList())
            {
                invokes.Remove(invoke);
                if (invoke.target) Call(invoke.target, invoke.method);
            }
            RunCoroutines(Phase.Update);
            Physics.UpdateMouseOver();
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started) Call(b, For(b).LateUpdate);
            RunCoroutines(Phase.EndOfFrame);
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                batch.ForEach(DestroyNow);
            }
            objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            Input.EndFrame();
            frameCount++;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Frame();
        }

        /// <summary>Frames until that much game time has passed.</summary>
        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / Time.deltaTime - 1e-3));

        internal static void Register(GameObject go) => objects.Add(go);
        internal static void Register(Behaviour b) => behaviours.Add(b);

        internal static void ReportException(Exception e)
        {
            ExceptionCount++;
            Debug.LogException(e);
        }

        /// <summary>Calls a script message; an exception in it is logged and counted, and the frame goes on.</summary>
        internal static object Call(Object target, MethodInfo method, params object[] args)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                ReportException(e);
                return null;
            }
        }

        // Script messages, found by name on the script's class (private or public), cached per type.
        internal sealed class Callbacks
        {
            /// <summary>
            /// The cache has no FixedUpdate entry, unlike Unity's set of script messages, so Frame
            /// never calls a script's FixedUpdate through it.
            /// </summary>
            public MethodInfo Awake, Start, Update, LateUpdate, OnEnable, OnDisable, OnDestroy, OnTriggerEnter, OnMouseEnter, OnMouseExit;
        }

        internal static Callbacks For(Object o)
        {
            var type = o.GetType();
            if (callbacks.TryGetValue(type, out var found)) return found;
            found = new Callbacks();
            foreach (var field in typeof(Callbacks).GetFields())
            {
                int parameters = field.Name == nameof(Callbacks.OnTriggerEnter) ? 1 : 0;
                for (var t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                {
                    var method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == field.Name && m.GetParameters().Length == parameters);
                    if (method == null) continue;
                    field.SetValue(found, method);
                    break;
                }
            }
            return callbacks[type] = found;
        }

        /// <summary>Awake (once) and OnEnable, if the component's object is active in the hierarchy.</summary>
        internal static void Activate(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, For(c).Awake);
            }
            if (c.enabledState && !c.live && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                c.live = true;
                Call(c, For(c).OnEnable);
            }
        }

        internal static void Deactivate(Component c)
        {
            if (!c.live) return;
            c.live = false;
            Call(c, For(c).OnDisable);
        }

        internal static void ActiveChanged(GameObject go)
        {
            if (go.activeInHierarchy) ActivateTree(go);
            else DeactivateTree(go);
        }

        private static void ActivateTree(GameObject go)
        {
            if (!go.activeSelf) return;
            foreach (var c in go.components.ToArray()) Activate(c);
            foreach (var child in go.transform.children.ToArray()) ActivateTree(child.gameObject);
        }

        private static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Deactivate(c);
            foreach (var co in coroutines.Where(co => co.owner.gameObject == go)) co.done = true;
            foreach (var child in go.transform.children.ToArray()) DeactivateTree(child.gameObject);
        }

        internal static void Created(ScriptableObject so)
        {
            Call(so, For(so).Awake);
            Call(so, For(so).OnEnable);
        }

        internal static void ScheduleDestroy(Object o)
        {
            if (o) pendingDestroy.Add(o);
        }

        private static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject go:
                    DeactivateTree(go);
                    DestroyTree(go);
                    go.transform.parentTransform?.children.Remove(go.transform);
                    go.transform.parentTransform = null;
                    break;
                case Transform _:
                    Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    Deactivate(c);
                    if (c.awoken) Call(c, For(c).OnDestroy);
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    if (o is ScriptableObject)
                    {
                        Call(o, For(o).OnDisable);
                        Call(o, For(o).OnDestroy);
                    }
                    o.destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.awoken) Call(c, For(c).OnDestroy);
                c.destroyed = true;
            }
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            go.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        private enum Phase
        {
            FixedUpdate,
            Update,
            EndOfFrame
        }

        private static void RunCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                bool ready = co.wait switch
                {
                    WaitForFixedUpdate _ => phase == Phase.FixedUpdate,
                    WaitForEndOfFrame _ => phase == Phase.EndOfFrame,
                    WaitForSeconds _ => phase == Phase.Update && Time.time >= co.resumeAt - 1e-4f,
                    Coroutine inner => phase == Phase.Update && inner.done,
                    _ => phase == Phase.Update && co.steppedFrame < frameCount
                };
                if (ready) Step(co);
            }
            coroutines.RemoveAll(co => co.done);
        }

        /// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested until it ends.</summary>
        private static void Step(Coroutine co)
        {
            co.steppedFrame = frameCount;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    ReportException(e);
                    break;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = top.Current;
                if (co.wait is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            co.done = true;
        }

        internal static void Invoke(MonoBehaviour target, string methodName, float time)
        {
            MethodInfo method = null;
            for (var t = target.GetType(); method == null && t != null; t = t.BaseType)
                method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (method == null) Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{methodName} couldn't be called.");
            else invokes.Add((target, method, Time.time + time));
        }

        internal static void LoadScene(string name) => pendingScene = name;

        /// <summary>Destroys every root object, then calls the public static Build() of the class "&lt;name&gt;Scene".</summary>
        private static void LoadPendingScene()
        {
            if (pendingScene == null) return;
            string name = pendingScene;
            pendingScene = null;
            // Every root object is torn down, unlike Unity, where objects marked DontDestroyOnLoad
            // survive a scene load; OnDisable and OnDestroy still run for each live or awoken
            // component.
            foreach (var root in RootObjects.ToList())
            {
                DeactivateTree(root);
                DestroyTree(root);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            Physics.Reset();
            var build = FindSceneBuilder(name + "Scene");
            if (build == null) Debug.LogError($"Scene '{name}' couldn't be loaded: no class {name}Scene with a public static Build().");
            else Call(null, build);
        }

        private static MethodInfo FindSceneBuilder(string typeName)
        {
            bool UsesEngine(Assembly a) => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine");

            MethodInfo Search(Assembly a)
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                return types.Where(t => t.Name == typeName)
                    .Select(t => t.GetMethod("Build", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null))
                    .FirstOrDefault(m => m != null);
            }

            var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
            return loaded.Where(UsesEngine).Select(Search).FirstOrDefault(m => m != null);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Each frame counts as exactly 0.02 s and there is no time scale, unlike Unity, where
        /// deltaTime follows real frame time and timeScale; realtimeSinceStartup here is game time,
        /// while in Unity it is wall-clock time.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time => (float)(Engine.frameCount * 0.02);
        public static float fixedTime => time;
        public static float realtimeSinceStartup => time;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal long steppedFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}

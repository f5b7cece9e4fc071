// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// The scene and the player loop. The host (example or test) builds objects, then calls
// Engine.Frame() once per frame; Engine.NewScene() empties the scene between runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> enabledSent = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static float fixedAccumulator;
        private static Action pendingLoad;

        /// <summary>Seconds of unscaled time one Frame() advances.</summary>
        public static float FrameDeltaTime { get; set; } = 1f / 60f;
        public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed);

        /// <summary>Destroys every object, resets time and input, and runs the
        /// [RuntimeInitializeOnLoadMethod] statics, as entering play mode does.</summary>
        public static void NewScene()
        {
            ClearScene();
            fixedAccumulator = 0f;
            pendingLoad = null;
            Time.Reset();
            Physics2D.gravity = new Vector2(0f, -9.81f);
            InputSystem.InputSystem.Reset();
            RenderSettings.Reset();
            Rendering.GraphicsSettings.Reset();
            Shader.ResetGlobals();
            RunRuntimeInitializers();
        }

        // Unity loads a scene at the end of the frame; time and devices carry on.
        internal static void LoadAtEndOfFrame(Action load) => pendingLoad = load;

        internal static void ClearScene()
        {
            foreach (GameObject go in objects.ToList()) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); awoken.Clear(); enabledSent.Clear(); started.Clear();
            destroyQueue.Clear(); coroutines.Clear();
            Physics2D.Reset();
        }

        private static void RunRuntimeInitializers()
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm == typeof(Engine).Assembly || !asm.GetReferencedAssemblies().Any(a => a.Name == "UnityEngine")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null && m.GetParameters().Length == 0) m.Invoke(null, null);
            }
        }

        /// <summary>Runs n frames of the player loop.</summary>
        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>Runs frames until the given seconds of unscaled time have passed.</summary>
        public static void Run(float seconds) => Frames(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameDeltaTime)));

        public static void Frame()
        {
            Time.BeginFrame(FrameDeltaTime);
            InputSystem.InputSystem.Update();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            // The loop runs as many fixed steps as the accumulated scaled time covers, with no cap
            // like Unity's Time.maximumDeltaTime. With the default 1/60 s frame and 0.02 s step,
            // the accumulator reads 0.0167, 0.0333, 0.03, 0.0267, 0.0233 and 0.02 over six frames.
            // The first frame runs no step and the next five run one each. The 1e-6 slack lets the
            // sixth frame count despite float rounding.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                Broadcast("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Time.EndFixedStep();
                RunStarts();
            }
            Broadcast("Update");
            RunCoroutines();
            ParticleSystem.StepAll(Time.deltaTime);
            Broadcast("LateUpdate");
            AudioSource.StepAll(Time.unscaledDeltaTime);
            ProcessDestroys();
            Action load = pendingLoad;
            pendingLoad = null;
            load?.Invoke();
        }

        // ---- messages ----

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && found == null; t = t.BaseType)
                found = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && !m.IsGenericMethod);
            methods[(type, name)] = found;
            return found;
        }

        internal static object Send(Object target, string message, params object[] args)
        {
            MethodInfo m = Method(target.GetType(), message);
            if (m == null) return null;
            object[] pass = m.GetParameters().Length == 0 ? null : args;
            // An exception from the message escapes with its original stack trace and aborts the
            // rest of Frame(). Unity instead logs it and goes on to the next behaviour and the
            // rest of the frame.
            try { return m.Invoke(target, pass); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Sends a message to every active, enabled behaviour on the object.</summary>
        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled && awoken.Contains(mb)) Send(mb, message, arg);
        }

        private static int Order(MonoBehaviour b) => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

        private static List<MonoBehaviour> Ordered() =>
            behaviours.Where(b => !b.destroyed).OrderBy(Order).ThenBy(b => b.CreationIndex).ToList();

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Ordered())
                if (!b.destroyed && b.isActiveAndEnabled && started.Contains(b)) Send(b, message);
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour b in Ordered())
            {
                if (b.destroyed || started.Contains(b) || !awoken.Contains(b) || !b.isActiveAndEnabled) continue;
                started.Add(b);
                object result = Send(b, "Start");
                if (result is IEnumerator routine) StartCoroutine(b, routine);
            }
        }

        // ---- lifetime ----

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void ComponentAdded(Component c)
        {
            if (c is Physics2DComponent pc) Physics2D.Register(pc);
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (held != null) held.Add(mb);
            else if (c.gameObject.activeInHierarchy) Wake(mb);
        }

        private static List<MonoBehaviour> held;

        // Scene loading sets serialized fields before Awake: components added inside 'setup' wake after it.
        internal static void HoldAwake(Action setup)
        {
            List<MonoBehaviour> outer = held;
            held = new List<MonoBehaviour>();
            List<MonoBehaviour> mine = held;
            try { setup(); }
            finally { held = outer; }
            foreach (MonoBehaviour mb in mine)
            {
                if (outer != null) outer.Add(mb);
                else if (!mb.destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!awoken.Contains(mb))
            {
                awoken.Add(mb);
                Send(mb, "Awake");
            }
            if (!mb.destroyed && mb.isActiveAndEnabled && !enabledSent.Contains(mb))
            {
                enabledSent.Add(mb);
                Send(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!enabledSent.Remove(mb)) return;
            Send(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.destroyed) return;
            if (mb.isActiveAndEnabled) Wake(mb);
            else Disable(mb);
        }

        internal static void HierarchyActiveChanged(GameObject root, bool active)
        {
            foreach (Transform t in root.transform.SelfAndDescendants().ToList())
            {
                foreach (Component c in t.gameObject.components.ToList())
                {
                    if (c is MonoBehaviour mb)
                    {
                        if (t.gameObject.activeInHierarchy) Wake(mb);
                        else { Disable(mb); StopAllCoroutines(mb); }
                    }
                }
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj.destroyQueued) return;
            obj.destroyQueued = true;
            destroyQueue.Add(obj);
        }

        private static void ProcessDestroys()
        {
            foreach (Object obj in destroyQueue.ToList())
            {
                destroyQueue.Remove(obj);
                if (obj) DestroyNow(obj);
            }
        }

        /// <summary>
        /// Passing a Transform here destroys its whole GameObject, whereas Unity refuses to destroy
        /// a Transform and logs an error instead.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.SelfAndDescendants().Skip(1).Reverse().ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                go.transform.DetachForDestroy();
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                StopAllCoroutines(mb);
                if (awoken.Contains(mb)) Send(mb, "OnDestroy");
                behaviours.Remove(mb);
                awoken.Remove(mb); started.Remove(mb);
            }
            if (c is Physics2DComponent pc) Physics2D.Unregister(pc);
            c.destroyed = true;
        }

        internal static IEnumerable<Object> Find(Type type, FindObjectsInactive inactive)
        {
            foreach (GameObject go in objects.ToList())
            {
                if (go.destroyed || (inactive == FindObjectsInactive.Exclude && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.components.ToList())
                {
                    if (c.destroyed || !type.IsInstanceOfType(c)) continue;
                    yield return c;
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { if (co != null) { co.finished = true; coroutines.Remove(co); } }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList()) StopCoroutine(co);
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.finished || co.startFrame == Time.frameCount) continue;
                if (Ready(co)) Advance(co);
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.current)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= co.waitUntil - 1e-5f;
                case WaitForSecondsRealtime w: return Time.realtimeSinceStartup >= co.waitUntil - 1e-5f;
                case Coroutine other: return other.finished;
                default: return true;
            }
        }

        private static void Advance(Coroutine co)
        {
            co.startFrame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (co.finished) return;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.current = y;
                if (y is WaitForSeconds ws) co.waitUntil = Time.time + ws.seconds;
                if (y is WaitForSecondsRealtime wr) co.waitUntil = Time.realtimeSinceStartup + wr.seconds;
                if (Ready(co) && y is Coroutine) continue;
                return;
            }
            co.finished = true;
            coroutines.Remove(co);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object current;
        internal float waitUntil;
        internal int startFrame;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unity's WaitForSecondsRealtime is a CustomYieldInstruction that can be enumerated. Here it
    /// is a plain class that only the coroutine runner recognises. Its wait is measured on
    /// Time.realtimeSinceStartup, which counts frame time rather than the wall clock.
    /// </summary>
    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }


    public static class Time
    {
        private static float scaledDelta, unscaledDelta, fixedTimeValue, timeValue, unscaledTimeValue;
        private static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float time => inFixedStep ? fixedTimeValue : timeValue;
        public static float unscaledTime => unscaledTimeValue;
        /// <summary>
        /// In Unity this is wall-clock time since the application started. Here it is the summed
        /// unscaled frame time, equal to unscaledTime and reset to zero by NewScene.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTimeValue;
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            scaledDelta = unscaledDelta = fixedTimeValue = timeValue = unscaledTimeValue = 0f;
            timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; inFixedStep = false;
        }

        internal static void BeginFrame(float unscaled)
        {
            frameCount++;
            unscaledDelta = unscaled;
            scaledDelta = unscaled * timeScale;
            unscaledTimeValue += unscaled;
            timeValue += scaledDelta;
        }

        internal static void BeginFixedStep() { fixedTimeValue += fixedDeltaTime; inFixedStep = true; }
        internal static void EndFixedStep() => inFixedStep = false;
    }
}

// Stand-in for the Unity engine: the simulated player loop (lifecycle calls in the engine's
// order, fixed steps with physics, coroutines, Invoke, the render step's camera callbacks,
// end-of-frame destruction), scene loading, the clock, input and the log. Time moves only when
// the host runs frames, so runs repeat exactly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the loop. Nothing in the game calls it.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<GameObject> doomed = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Routine> invokes = new List<Routine>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static readonly string[] renderMessages = { "OnPreCull", "OnPreRender", "OnPostRender" };

        internal static double clock;
        static double fixedClock;
        static int frameCount;
        static int pendingScene = -1;
        static AsyncOperation pendingOperation;
        internal static int activeScene;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public string method;
            public object wait;
            public double at;
            public int frame;
            public bool done;
        }

        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++)
            {
                Frame(FrameTime);
            }
        }

        public static void Frame(float deltaTime)
        {
            frameCount++;
            if (pendingScene >= 0)
            {
                LoadPendingScene();
            }
            clock += deltaTime;
            Time.deltaTime = deltaTime;
            RunStarts();

            while (fixedClock + Time.fixedDeltaTime <= clock + 1e-6)
            {
                fixedClock += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = deltaTime;

            Call("Update");
            RunRoutines();
            RunInvokes();
            Render();
            DestroyDoomed();
            Input.EndFrame();
        }

        /// <summary>
        /// For tests: destroys every object at once and clears the timers and the clock.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            doomed.Clear();
            routines.Clear();
            invokes.Clear();
            Physics.contacts.Clear();
            clock = fixedClock = 0;
            pendingScene = -1;
            activeScene = 0;
            Input.Release();
            Input.EndFrame();
            Input.touches = new Touch[0];
            Input.acceleration = Vector3.zero;
        }

        internal static AsyncOperation RequestScene(int index)
        {
            pendingScene = index;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        static void LoadPendingScene()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null && !go.keep)
                {
                    DestroyNow(go);
                }
            }
            Compact();
            activeScene = index;
            pendingOperation.isDone = true;
            SceneManager.RaiseLoaded(new Scene(index));
        }

        static void RunStarts()
        {
            bool again = true;
            while (again)
            {
                again = false;
                foreach (Behaviour b in behaviours.ToArray())
                {
                    if (!b.started && b.enabledCalled && !b.gameObject.doomed)
                    {
                        b.started = true;
                        again = true;
                        Send(b, "Start", null);
                    }
                }
            }
        }

        static void Call(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.started && b.enabledCalled && !b.gameObject.doomed)
                {
                    Send(b, message, null);
                }
            }
        }

        static void Render()
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                Camera camera = b as Camera;
                if (camera == null || !camera.enabledCalled)
                {
                    continue;
                }
                foreach (string message in renderMessages)
                {
                    foreach (Component c in camera.gameObject.components.ToArray())
                    {
                        MonoBehaviour script = c as MonoBehaviour;
                        if (script != null && script.enabledCalled)
                        {
                            Send(script, message, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings a behaviour's Awake, OnEnable and OnDisable in line with its state: Awake once
        /// when its object is first active in the hierarchy, OnEnable while it is enabled there.
        /// </summary>
        internal static void Refresh(Behaviour b)
        {
            if (b == null || b.destroyed || b.gameObject.doomed)
            {
                return;
            }
            if (!b.gameObject.activeInHierarchy)
            {
                if (b.enabledCalled)
                {
                    b.enabledCalled = false;
                    StopCoroutines(b as MonoBehaviour, null);
                    Send(b, "OnDisable", null);
                }
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake", null);
                if (!b.gameObject.activeInHierarchy || b.destroyed)
                {
                    return;
                }
            }
            if (b.isEnabled && !b.enabledCalled)
            {
                b.enabledCalled = true;
                Send(b, "OnEnable", null);
            }
            else if (!b.isEnabled && b.enabledCalled)
            {
                b.enabledCalled = false;
                Send(b, "OnDisable", null);
            }
        }

        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Refresh(c as Behaviour);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        /// <summary>
        /// Calls the message method of a script, private or inherited, with the argument when it
        /// takes one. An exception is logged and the loop goes on, as in the engine.
        /// </summary>
        internal static void Send(Component target, string message, object argument)
        {
            MethodInfo method = FindMethod(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new object[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methods.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                methods[type] = byName;
            }
            MethodInfo found;
            if (byName.TryGetValue(name, out found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length <= 1 && !method.IsGenericMethod)
                    {
                        found = method;
                        break;
                    }
                }
            }
            byName[name] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Routine r = new Routine() { owner = owner, routine = routine };
            routines.Add(r);
            Step(r);
            // Yielding the Coroutine returned here resumes the caller on the next frame, because
            // Ready has no case for it. Unity instead waits until the started coroutine has
            // finished.
            return new Coroutine();
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Routine r in routines)
            {
                if (r.owner == owner && (routine == null || r.routine == routine))
                {
                    r.done = true;
                }
            }
            routines.RemoveAll(r => r.done);
        }

        static void Step(Routine r)
        {
            bool more = false;
            try
            {
                more = r.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
            if (!more)
            {
                r.done = true;
                routines.Remove(r);
                return;
            }
            r.wait = r.routine.Current;
            r.frame = frameCount;
            WaitForSeconds seconds = r.wait as WaitForSeconds;
            if (seconds != null)
            {
                r.at = clock + seconds.seconds;
            }
        }

        static bool Ready(Routine r)
        {
            if (r.wait is WaitForSeconds)
            {
                return clock >= r.at - 1e-6;
            }
            AsyncOperation operation = r.wait as AsyncOperation;
            if (operation != null)
            {
                return operation.isDone;
            }
            CustomYieldInstruction custom = r.wait as CustomYieldInstruction;
            if (custom != null)
            {
                return !custom.keepWaiting;
            }
            return r.frame < frameCount;
        }

        static void RunRoutines()
        {
            foreach (Routine r in routines.ToArray())
            {
                if (!r.done && r.owner && !r.owner.gameObject.doomed && Ready(r))
                {
                    Step(r);
                }
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new Routine() { owner = owner, method = method, at = clock + delay });
        }

        static void RunInvokes()
        {
            foreach (Routine r in invokes.ToArray())
            {
                if (r.at <= clock + 1e-6)
                {
                    invokes.Remove(r);
                    if (r.owner)
                    {
                        Send(r.owner, r.method, null);
                    }
                }
            }
        }

        internal static void Doom(GameObject go)
        {
            if (!go.doomed && !go.destroyed)
            {
                doomed.Add(go);
                MarkDoomed(go);
            }
        }

        static void MarkDoomed(GameObject go)
        {
            go.doomed = true;
            foreach (Transform child in go.transform.children)
            {
                MarkDoomed(child.gameObject);
            }
        }

        static void DestroyDoomed()
        {
            while (doomed.Count > 0)
            {
                GameObject[] list = doomed.ToArray();
                doomed.Clear();
                foreach (GameObject go in list)
                {
                    DestroyNow(go);
                }
            }
            Compact();
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            Collect(go, tree);
            foreach (GameObject g in tree)
            {
                g.doomed = true;
                foreach (Component c in g.components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.enabledCalled)
                    {
                        b.enabledCalled = false;
                        Send(b, "OnDisable", null);
                    }
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.awoken)
                    {
                        Send(b, "OnDestroy", null);
                    }
                }
            }
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                }
            }
            Transform parent = go.transform.parentTransform;
            if (parent != null)
            {
                parent.children.Remove(go.transform);
            }
        }

        static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, tree);
            }
        }

        static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            routines.RemoveAll(r => r.done || r.owner.destroyed);
            invokes.RemoveAll(r => r.owner.destroyed);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        /// <summary>
        /// This stub fixes the step at 0.02 seconds and gives it no setter, unlike Unity, where
        /// fixedDeltaTime can be assigned. Frame counts its fixed steps with this value.
        /// </summary>
        public static float fixedDeltaTime
        {
            get { return 0.02f; }
        }

        /// <summary>
        /// Inside FixedUpdate this still returns the frame's clock, whereas Unity returns fixedTime
        /// there.
        /// </summary>
        public static float time
        {
            get { return (float)Engine.clock; }
        }

        /// <summary>
        /// This returns the simulated clock, unlike Unity, which measures real time since startup
        /// whether or not frames run.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)Engine.clock; }
        }
    }

    /// <summary>
    /// Mouse, touches and accelerometer, set by the host; a press reads as "down" for one frame.
    /// </summary>
    public static class Input
    {
        static bool pressed;
        static bool down;
        static bool up;
        internal static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }

        /// <summary>
        /// Only button 0 is tracked here, while Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static void Press(Vector3 position)
        {
            mousePosition = position;
            pressed = down = true;
        }

        public static void Release()
        {
            up = pressed;
            pressed = false;
        }

        public static void SetTouches(params Touch[] current)
        {
            touches = current;
        }

        internal static void EndFrame()
        {
            down = up = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Log("ERROR: " + message);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        readonly int index;

        internal Scene(int index)
        {
            this.index = index;
        }

        public int buildIndex
        {
            get { return index; }
        }
    }

    /// <summary>
    /// A load happens at the start of the next frame: every root object not kept by
    /// DontDestroyOnLoad goes, then sceneLoaded asks the host to build the scene.
    /// </summary>
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.RequestScene(sceneBuildIndex);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return Engine.RequestScene(sceneBuildIndex);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Engine.activeScene);
        }

        internal static void RaiseLoaded(Scene scene)
        {
            if (sceneLoaded != null)
            {
                sceneLoaded(scene, LoadSceneMode.Single);
            }
        }
    }
}

// Stand-in of the Unity engine: the frame loop (the stand-in's own class, not Unity API), scene
// loading and coroutines. The player and the tests drive it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();
        internal static bool building;
        internal static string pendingScene;
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Stopwatch clock = Stopwatch.StartNew();
        static int stamp;

        public static bool quit { get; internal set; }

        static EngineLoop()
        {
            // As in the engine, an exception on another thread is logged and the program goes on.
            ExceptionHandling.SetUnhandledExceptionHandler(ex =>
            {
                Debug.LogException(ex);
                return true;
            });
        }

        public static void RegisterScene(string name, Action builder)
        {
            scenes[name] = builder;
        }

        // Starts the program at this scene: every object, DontDestroyOnLoad ones included, goes.
        public static void LoadScene(string name)
        {
            quit = false;
            Build(name, true);
        }

        internal static List<GameObject> Live()
        {
            objects.RemoveAll(o => o.destroyed);
            return new List<GameObject>(objects);
        }

        static void Build(string name, bool all)
        {
            foreach (GameObject go in Live())
            {
                if (go.transform.parent == null && (all || !go.dontDestroy))
                {
                    go.DestroyTree();
                }
            }
            behaviours.RemoveAll(b => b.destroyed);
            building = true;
            try
            {
                scenes[name]();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in Live())
            {
                if (go.transform.parent == null)
                {
                    go.Awaken();
                }
            }
        }

        static List<MonoBehaviour> Active()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.FindAll(b => b.enabled && b.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Each frame here sends only Start and Update to behaviours, then resumes coroutines and
        /// runs due Invoke calls; FixedUpdate, LateUpdate and OnGUI, which Unity's loop also calls,
        /// never run in this stub.
        /// </summary>
        public static void Frame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            stamp++;
            Action action;
            while (mainThread.TryDequeue(out action))
            {
                Guard(action);
            }
            foreach (MonoBehaviour mb in Active())
            {
                if (!mb.started)
                {
                    mb.started = true;
                    mb.SendMessage("Start");
                }
            }
            foreach (MonoBehaviour mb in Active())
            {
                mb.SendMessage("Update");
            }
            StepCoroutines(false);
            foreach (var call in invokes.FindAll(i => i.time <= Time.time))
            {
                invokes.Remove(call);
                if (call.owner != null)
                {
                    MethodInfo method = call.owner.GetType().GetMethod(call.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    Guard(() => method.Invoke(call.owner, null));
                }
            }
            stamp++;
            StepCoroutines(true);
            Input.EndFrame();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                Build(name, false);
            }
        }

        // Runs frames, about 60 a second, until the condition holds or the time is out.
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (quit || watch.Elapsed.TotalSeconds > seconds)
                {
                    return condition();
                }
                Frame();
                Thread.Sleep(15);
            }
            return true;
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex is TargetInvocationException ? ex.InnerException : ex);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.stack.Push(routine);
            if (Step(c))
            {
                coroutines.Add(c);
            }
            return c;
        }

        // Runs the coroutine to its next yield; false when it has ended.
        static bool Step(Coroutine c)
        {
            while (true)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    return false;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        return false;
                    }
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = top.Current;
                c.stamp = stamp;
                if (c.wait is WaitForSeconds w)
                {
                    c.until = Time.time + w.seconds;
                }
                return true;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame)
            {
                return endOfFrame && c.stamp < stamp;
            }
            if (endOfFrame)
            {
                return false;
            }
            switch (c.wait)
            {
                case WaitForSeconds w:
                    return Time.time >= c.until;
                case AsyncOperation op:
                    return op.isDone;
                case WWW www:
                    return www.isDone;
                default:
                    return c.stamp < stamp;
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(c);
                }
                else if (Ready(c, endOfFrame) && !Step(c))
                {
                    coroutines.Remove(c);
                }
            }
        }
    }
}

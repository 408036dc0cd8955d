// Stand-in for the Unity engine's player loop (the engine is not here), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the scene on game time, frame by frame, and keeps the engine's bookkeeping: roots,
    /// behaviours, coroutines and Invokes. The start and the tests drive it.
    /// </summary>
    public static class Host
    {
        private const double Epsilon = 1e-5;
        private const float FrameSeconds = 0.05f;

        private sealed class InvokeCall
        {
            public MonoBehaviour owner;
            public string methodName;
            public MethodInfo method;
            public double due;
            public float rate;
            public bool cancelled;
        }

        private static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static double now;
        private static long frame;

        /// <summary>Raised after each frame.</summary>
        public static event Action FrameEnd;

        /// <summary>Raised by Advertisement.Show with the placement.</summary>
        public static event Action<string> AdShown;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Exceptions that the loop caught and logged (in Start, Update, Invokes, coroutines).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>The root objects in creation order (a copy, safe to change the scene while reading).</summary>
        public static IEnumerable<GameObject> Roots
        {
            get { return roots.ToArray(); }
        }

        /// <summary>
        /// One frame of dt seconds: Start (once, for enabled behaviours on active objects), Update,
        /// the Invokes that are due, the coroutines that may go on; then FrameEnd.
        /// </summary>
        public static void Step(float dt)
        {
            frame++;
            now += dt;
            Time.deltaTime = dt;
            Input.BeginFrame();

            MonoBehaviour[] current = behaviours.ToArray();
            foreach (MonoBehaviour b in current)
            {
                if (!b.hostStarted && Runs(b))
                {
                    b.hostStarted = true;
                    object result = Call(b, "Start");
                    if (result is IEnumerator routine)
                        StartCoroutine(b, routine);
                }
            }
            foreach (MonoBehaviour b in current)
            {
                if (b.hostStarted && Runs(b))
                    Call(b, "Update");
            }

            foreach (InvokeCall call in invokes.OrderBy(i => i.due).ToArray())
            {
                while (!call.cancelled && call.due <= now + Epsilon)
                {
                    if (call.rate < 0f)
                    {
                        call.cancelled = true;
                        invokes.Remove(call);
                    }
                    else
                    {
                        call.due += call.rate;
                    }
                    CallMethod(call.owner, call.method, null);
                }
            }

            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.waitingOn == null && frame >= c.readyFrame && now + Epsilon >= c.readyTime)
                    Advance(c);
            }

            Input.EndFrame();
            FrameEnd?.Invoke();
        }

        /// <summary>
        /// Frames of 0.05 s: at least 1 s, then until no coroutine runs and no tween plays, at most
        /// maxSeconds in all. Invokes do not keep it going.
        /// </summary>
        public static void RunUntilIdle(float maxSeconds = 300f)
        {
            double elapsed = 0;
            while (elapsed < maxSeconds - Epsilon)
            {
                Step(FrameSeconds);
                elapsed += FrameSeconds;
                if (elapsed >= 1.0 - Epsilon && coroutines.Count == 0 && !UITweener.AnyPlaying)
                    break;
            }
        }

        /// <summary>Frames of 0.05 s (the last one shorter if need be) for that much game time.</summary>
        public static void Wait(float seconds)
        {
            double left = seconds;
            while (left > Epsilon)
            {
                float dt = (float)Math.Min(FrameSeconds, left);
                Step(dt);
                left -= dt;
            }
        }

        /// <summary>Sends OnApplicationFocus(focus) to every behaviour on an active object.</summary>
        public static void SetFocus(bool focus)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed && b.gameObject.activeInHierarchy)
                {
                    MethodInfo m = FindMethod(b.GetType(), "OnApplicationFocus", typeof(bool));
                    if (m != null)
                        CallMethod(b, m, new object[] { focus });
                }
            }
        }

        /// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.Press(key);
        }

        /// <summary>Forgets every object, coroutine, Invoke, key, the time, the quit request, the caught
        /// exceptions and the FrameEnd and AdShown handlers.</summary>
        public static void Reset()
        {
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            Exceptions.Clear();
            now = 0;
            frame = 0;
            Time.deltaTime = 0f;
            Input.Clear();
            QuitRequested = false;
            FrameEnd = null;
            AdShown = null;
        }

        internal static void RaiseAdShown(string placement)
        {
            AdShown?.Invoke(placement);
        }

        internal static void Report(Exception ex)
        {
            if (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            Exceptions.Add(ex);
            Debug.LogError(ex);
        }

        // ---- the tree ----

        internal static void AddRoot(GameObject go)
        {
            roots.Add(go);
        }

        internal static int RootIndex(GameObject go)
        {
            return roots.IndexOf(go);
        }

        /// <summary>Moves a transform under parent (null: a root) at the end.</summary>
        internal static void Attach(Transform t, Transform parent)
        {
            if (t.parent_ == parent)
                return;
            for (Transform p = parent; p != null; p = p.parent_)
            {
                if (p == t)
                    throw new InvalidOperationException("A transform cannot become a child of itself or its children.");
            }
            GameObject go = t.gameObject;
            bool wasActive = go.activeInHierarchy;
            Detach(t);
            t.parent_ = parent;
            if (parent != null)
                parent.children.Add(t);
            else if (!go.destroyed)
                roots.Add(go);
            if (go.activeInHierarchy != wasActive)
                ActivationChanged(go);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelf_ == value)
                return;
            bool wasActive = go.activeInHierarchy;
            go.activeSelf_ = value;
            if (go.activeInHierarchy != wasActive)
                ActivationChanged(go);
        }

        /// <summary>go's activeInHierarchy flipped, and with it that of its active-self subtree.</summary>
        private static void ActivationChanged(GameObject go)
        {
            if (go.activeInHierarchy)
                return;
            List<GameObject> flipped = new List<GameObject>();
            CollectActiveSelf(go, flipped);
            HashSet<GameObject> set = new HashSet<GameObject>(flipped);
            StopCoroutines(c => set.Contains(c.owner.gameObject));
        }

        private static void CollectActiveSelf(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children)
            {
                if (child.gameObject_.activeSelf_)
                    CollectActiveSelf(child.gameObject_, into);
            }
        }

        internal static void Register(MonoBehaviour b)
        {
            behaviours.Add(b);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            Transform t = go.transform;
            Detach(t);
            t.parent_ = null;
            MarkDestroyed(go);
        }

        private static void Detach(Transform t)
        {
            if (t.parent_ != null)
                t.parent_.children.Remove(t);
            else
                roots.Remove(t.gameObject_);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
                Forget(c);
            foreach (Transform child in go.transform.children)
                MarkDestroyed(child.gameObject_);
        }

        private static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour b)
            {
                behaviours.Remove(b);
                CancelInvoke(b, null);
                StopCoroutines(co => co.owner == b);
            }
        }

        // ---- messages ----

        private static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled_ && b.gameObject.activeInHierarchy;
        }

        private static object Call(MonoBehaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            return m == null ? null : CallMethod(b, m, null);
        }

        private static object CallMethod(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(b, args);
            }
            catch (Exception ex)
            {
                Report(ex);
                return null;
            }
        }

        /// <summary>The method of that name and parameters declared on the type or its nearest base
        /// (any visibility), below MonoBehaviour.</summary>
        private static MethodInfo FindMethod(Type type, string name, params Type[] parameters)
        {
            var key = (type, name, parameters.Length);
            if (methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, parameters, null);
                if (found != null)
                    break;
            }
            methods[key] = found;
            return found;
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour b, string methodName, float time, float rate)
        {
            MethodInfo m = FindMethod(b.GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            invokes.Add(new InvokeCall { owner = b, methodName = methodName, method = m, due = now + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour b, string methodName)
        {
            foreach (InvokeCall call in invokes.ToArray())
            {
                if (call.owner == (object)b && (methodName == null || call.methodName == methodName))
                {
                    call.cancelled = true;
                    invokes.Remove(call);
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (routine == null)
                throw new ArgumentNullException(nameof(routine));
            if (b.destroyed || !b.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = b, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        /// <summary>Runs the routine to its next yield and notes when it may go on.</summary>
        private static void Advance(Coroutine c)
        {
            while (true)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception ex)
                {
                    Report(ex);
                    more = false;
                }
                if (c.done)
                    return;
                if (!more)
                {
                    Finish(c);
                    return;
                }
                object yielded = c.routine.Current;
                if (yielded is Coroutine inner)
                {
                    if (inner.done)
                        continue;
                    c.waitingOn = inner;
                    inner.waiters.Add(c);
                    return;
                }
                c.readyFrame = frame + 1;
                c.readyTime = yielded is WaitForSeconds wait ? now + wait.seconds : 0;
                return;
            }
        }

        /// <summary>Ends the routine; the routines that waited for it go on at once.</summary>
        private static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            ResumeWaiters(c);
        }

        private static void ResumeWaiters(Coroutine c)
        {
            foreach (Coroutine waiter in c.waiters.ToArray())
            {
                if (!waiter.done && waiter.waitingOn == c)
                {
                    waiter.waitingOn = null;
                    Advance(waiter);
                }
            }
        }

        /// <summary>Stops the matching routines; a routine that waited for one of them goes on.</summary>
        private static void StopCoroutines(Func<Coroutine, bool> match)
        {
            List<Coroutine> stopped = coroutines.Where(match).ToList();
            foreach (Coroutine c in stopped)
            {
                c.done = true;
                coroutines.Remove(c);
            }
            foreach (Coroutine c in stopped)
                ResumeWaiters(c);
        }
    }
}

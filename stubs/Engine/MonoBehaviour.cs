// Stand-in for UnityEngine's MonoBehaviour, Coroutine and WaitForSeconds (the engine is not here), written from this project's calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A script. Its message methods (Start, Update, OnApplicationFocus) are found by name, of any
    /// visibility, and called by Host.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool hostStarted;

        /// <summary>
        /// Runs the routine at once up to its first yield; the rest runs in later frames. The
        /// returned Coroutine can be yielded by another routine, which then waits for it. On an
        /// inactive object nothing runs and null is returned.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine);
        }

        /// <summary>Calls the method of that name (no parameters) after time seconds of game time.</summary>
        public void Invoke(string methodName, float time)
        {
            Host.AddInvoke(this, methodName, time, -1f);
        }

        /// <summary>Calls the method after time seconds, then every repeatRate seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0f)
            {
                Debug.LogError("InvokeRepeating: the repeat rate must be above 0 (" + methodName + ")");
                return;
            }
            Host.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Host.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Host.CancelInvoke(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>A running routine of a behaviour; yielding it waits until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal Coroutine waitingOn;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal long readyFrame;
        internal double readyTime;

        internal Coroutine()
        {
        }
    }

    /// <summary>Resumes the routine once that much game time has passed (in a later frame).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}

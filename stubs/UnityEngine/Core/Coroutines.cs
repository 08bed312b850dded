// Stand-in for UnityEngine's coroutines and yield instructions, written for the .NET build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each started routine becomes a Coroutine holding a stack of enumerators. Step advances the
    /// top enumerator, pushes any IEnumerator it yields as a nested routine, pops finished ones,
    /// and records what the routine now waits on. Coroutines.Run is called by the frame loop once
    /// per phase; it resumes routines whose Ready check passes and finishes those whose owner is
    /// gone or inactive.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public float waitTime { get; set; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;
        public bool isDone { get; private set; }
        /// <summary>
        /// Progress is 0 until completion and 1 after it, unlike Unity, whose operations report
        /// values in between while loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }
        internal void InternalComplete()
        {
            if (isDone) return;
            isDone = true;
            onCompleted?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Phase phase;
        internal int resumeFrame;
        internal float resumeTime = float.NegativeInfinity;
        internal object waitingOn;

        internal bool Ready(Phase now)
        {
            if (phase != now) return false;
            if (now == Phase.Update && Time.frameCount < resumeFrame) return false;
            switch (waitingOn)
            {
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case WaitForSeconds _: return Time.time >= resumeTime;
                default: return true;
            }
        }

        // Runs the routine until it yields something to wait for, or ends.
        internal void Step()
        {
            waitingOn = null;
            while (stack.Count > 0 && !done)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                phase = Phase.Update;
                resumeFrame = Time.frameCount + 1;
                waitingOn = current;
                switch (current)
                {
                    case Coroutine c: if (c.done) continue; resumeFrame = 0; break;
                    case AsyncOperation op: if (op.isDone) continue; resumeFrame = 0; break;
                    case WaitForSeconds w: resumeTime = Time.time + w.seconds; break;
                    case WaitForEndOfFrame _: phase = Phase.EndOfFrame; resumeFrame = 0; break;
                    case WaitForFixedUpdate _: phase = Phase.Fixed; resumeFrame = 0; break;
                }
                return;
            }
            Finish();
        }

        internal void Finish() { done = true; stack.Clear(); Coroutines.running.Remove(this); }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.gameObject.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in running.Where(c => c.owner == (object)owner && match(c)).ToList()) c.Finish();
        }

        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);

        internal static void Run(Coroutine.Phase phase)
        {
            foreach (var c in running.ToList())
            {
                if (c.done) continue;
                if (Object.IsNull(c.owner) || !c.owner.gameObject.activeInHierarchy) { c.Finish(); continue; }
                if (c.Ready(phase)) c.Step();
            }
        }
    }
}

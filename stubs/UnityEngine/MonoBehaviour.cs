// Stand-in for Unity's MonoBehaviour: coroutines and Invoke by name, run by the stand-in's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.ToArray()) if (c.routine == routine) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) => StandIn.AddInvoke(this, methodName, time, repeatRate);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    /// <summary>A running coroutine: a stack of enumerators (nested ones on top) and what its top waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal int resumeFrame;
        public bool IsDone { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            if (IsDone) return;
            IsDone = true;
            owner?.coroutines.Remove(this);
        }

        /// <summary>Is the top waiting for something that has not yet come? (checked in the coroutine phase)</summary>
        internal bool Waiting(StandIn.Phase phase)
        {
            switch (waitingFor)
            {
                case null: return phase != StandIn.Phase.Update || Time.frameCount < resumeFrame;
                case WaitForSeconds w: return phase != StandIn.Phase.Update || Time.time < resumeAt;
                case WaitForEndOfFrame _: return phase != StandIn.Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase != StandIn.Phase.Fixed;
                case Coroutine c: return phase != StandIn.Phase.Update || !c.IsDone;
                case AsyncOperation op: return phase != StandIn.Phase.Update || !op.isDone;
                case IEnumerator e: return phase != StandIn.Phase.Update || e.MoveNext();
                default: return phase != StandIn.Phase.Update || Time.frameCount < resumeFrame;
            }
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        internal void Step()
        {
            while (!IsDone)
            {
                if (owner != null && (owner.destroyed || !owner.gameObject.activeInHierarchy)) { Stop(); return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (IsDone) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                // A custom yield instruction is an IEnumerator that is waited on, not pushed.
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitingFor = y;
                resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                // Unity asks a custom instruction once at the yield itself; it resumes on a later frame either way.
                if (y is CustomYieldInstruction ci) ci.MoveNext();
                return;
            }
        }
    }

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
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>An operation that the stand-in's frame loop advances until done (scene loads, unloads, async resource loads).</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Func<AsyncOperation, bool> tick;
        bool done;
        public bool isDone => done;
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal AsyncOperation() { }
        internal AsyncOperation(Func<AsyncOperation, bool> tick) { this.tick = tick; StandIn.AddOperation(this); }

        /// <summary>Advances one frame; true when it has finished.</summary>
        internal bool Advance()
        {
            if (done) return true;
            bool finished;
            try { finished = tick == null || tick(this); }
            catch (Exception e) { Debug.LogException(e); finished = true; }
            if (!finished) return false;
            done = true;
            progress = 1f;
            return true;
        }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => loaded;
        internal ResourceRequest(Func<AsyncOperation, bool> tick) : base(tick) { }
    }
}

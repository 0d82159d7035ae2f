// Stand-in for the Unity engine: coroutines and what they yield. A coroutine runs on its
// MonoBehaviour until its first yield, then resumes each frame once what it yielded is done:
// null (next frame), WaitForSeconds, WaitForEndOfFrame, a WWW or other AsyncOperation, a nested
// Coroutine or IEnumerator, a CustomYieldInstruction.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Ready has no case for this instruction, so a coroutine that yields it resumes with the plain
    /// next-frame ones after Update, not after FixedUpdate as in Unity.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// The base operation reports itself done at once, so a coroutine that yields one without
        /// an override resumes on the next frame; in Unity such an operation finishes only when the
        /// engine's work does.
        /// </summary>
        public virtual bool isDone { get { return true; } }
        public virtual float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation = true;
        public int priority;
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal string methodName;
        object waitingOn;
        float resumeAt;
        bool endOfFrame;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        internal void Stop() { finished = true; stack.Clear(); }

        bool Ready(bool atEndOfFrame)
        {
            if (endOfFrame) return atEndOfFrame;
            if (atEndOfFrame) return false;
            switch (waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.finished;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return true;
            }
        }

        internal void Resume(bool atEndOfFrame)
        {
            if (finished || !Ready(atEndOfFrame)) return;
            Step();
        }

        /// <summary>Runs the coroutine until its next yield.</summary>
        internal void Step()
        {
            waitingOn = null;
            endOfFrame = false;
            while (stack.Count > 0)
            {
                if (owner.destroyed || finished) { Finish(); return; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    if (EngineLoop.RethrowExceptions) throw;
                    return;
                }
                if (finished) return;
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitingOn = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                if (y is WaitForEndOfFrame) endOfFrame = true;
                return;
            }
            Finish();
        }

        void Finish()
        {
            finished = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }
    }
}

// Stand-in for Unity's coroutines: Coroutine and the yield instructions, resumed by the engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>Waits this many seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A running coroutine: a stack of iterators (nested IEnumerator yields) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Other }

        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal MonoBehaviour owner;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Wait wait;
        int mark;
        double until;
        Coroutine waitCoroutine;
        AsyncOperation waitOperation;

        Coroutine() { }

        /// <summary>Runs at once up to the first yield, as StartCoroutine does.</summary>
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            running.Add(c);
            c.Step();
            return c;
        }

        internal void Stop()
        {
            done = true;
            running.Remove(this);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.owner == (object)owner) c.Stop();
            }
        }

        void Step()
        {
            while (!done)
            {
                if (stack.Count == 0)
                {
                    Stop();
                    return;
                }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.done) continue;
                        wait = Wait.Other;
                        waitCoroutine = other;
                        return;
                    case AsyncOperation operation:
                        if (operation.isDone) continue;
                        wait = Wait.Other;
                        waitOperation = operation;
                        return;
                    case WaitForSeconds seconds:
                        wait = Wait.Seconds;
                        until = Time.timeD + seconds.seconds;
                        mark = Time.frameCount;
                        return;
                    case WaitForFixedUpdate _:
                        wait = Wait.Fixed;
                        mark = Engine.fixedSteps;
                        return;
                    case WaitForEndOfFrame _:
                        wait = Wait.EndOfFrame;
                        mark = Engine.endOfFrames;
                        return;
                    default:
                        wait = Wait.Frame;
                        mark = Time.frameCount;
                        return;
                }
            }
        }

        bool Ready(Wait phase)
        {
            switch (wait)
            {
                case Wait.Frame:
                    return phase == Wait.Frame && Time.frameCount > mark;
                case Wait.Seconds:
                    return phase == Wait.Frame && Time.frameCount > mark && Time.timeD >= until - 1e-6;
                case Wait.Fixed:
                    return phase == Wait.Fixed && Engine.fixedSteps > mark;
                case Wait.EndOfFrame:
                    return phase == Wait.EndOfFrame && Engine.endOfFrames > mark;
                default:
                    return phase == Wait.Frame && (waitCoroutine != null ? waitCoroutine.done : waitOperation.isDone);
            }
        }

        /// <summary>Resumes, in start order, every coroutine whose wait ends in this phase of the frame.</summary>
        internal static void Resume(Wait phase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || !c.Ready(phase)) continue;
                if (!Object.Alive(c.owner) || !c.owner.go.activeInHierarchy)
                {
                    c.Stop();
                    continue;
                }
                c.waitCoroutine = null;
                c.waitOperation = null;
                c.Step();
            }
        }
    }
}

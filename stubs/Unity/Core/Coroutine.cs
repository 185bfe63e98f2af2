// Stand-in for the Unity engine: Coroutine, YieldInstruction and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>
    /// An operation a coroutine can wait on. Subclasses complete it either by calling MarkDone or by
    /// overriding Poll, which is asked (on the main thread) while the operation is not yet done.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool _isDone;

        public bool isDone
        {
            get
            {
                if (!_isDone && Poll())
                {
                    _isDone = true;
                }
                return _isDone;
            }
        }

        protected internal void MarkDone()
        {
            _isDone = true;
        }

        protected virtual bool Poll()
        {
            return false;
        }
    }

    /// <summary>A running coroutine: a stack of nested routines and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitFor;
        private int _lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            _stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }

        internal IEnumerator Routine { get; }

        internal bool Done { get; private set; }

        internal void Stop()
        {
            if (Done)
            {
                return;
            }
            Done = true;
            _stack.Clear();
            _waitFor = null;
            Owner._coroutines.Remove(this);
        }

        /// <summary>Whether the loop should resume it in this frame's coroutine pass.</summary>
        internal bool ReadyToResume()
        {
            if (Done || _lastStepFrame == Time.frameCount)
            {
                return false;
            }
            if (_waitFor is AsyncOperation operation)
            {
                return operation.isDone;
            }
            if (_waitFor is Coroutine other)
            {
                return other.Done;
            }
            return true;
        }

        /// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
        internal void Step()
        {
            _lastStepFrame = Time.frameCount;
            _waitFor = null;
            while (!Done)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    EngineLoop.ReportException(exception);
                    Stop();
                    return;
                }
                if (Done)
                {
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitFor = top.Current;
                return;
            }
        }
    }
}

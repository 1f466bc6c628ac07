/*
 * Runs a stack of enumerators as one engine coroutine, so nested routines, tasks and other running
 * coroutines can be waited on from inside it. Each MoveNext calls Step, which loops until it has a
 * value for the engine or the stack is empty. Along the way it holds at a pending Task or started
 * CustomCoroutine, pops finished enumerators and pushes yielded ones. Completion, an exception or
 * Stop marks it done and removes it from its owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Wellezo.Core.CustomCoroutines
{
    /// <summary>
    /// A coroutine run by Coroutines. Besides what the engine understands it may yield a Task (it
    /// waits until the task is done), another started CustomCoroutine (it waits until that one is
    /// done) or an IEnumerator (an unstarted CustomCoroutine too), which runs nested. An exception
    /// thrown anywhere in it ends the coroutine and goes to the first TryCatch handler of a
    /// matching type; with none it goes on to the engine.
    /// </summary>
    public class CustomCoroutine : IEnumerator
    {
        /// <summary>
        /// The top is the innermost running routine, and the routine given to the constructor sits
        /// at the bottom.
        /// </summary>
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private readonly List<KeyValuePair<Type, Action<Exception>>> handlers = new List<KeyValuePair<Type, Action<Exception>>>();
        private Coroutines owner;
        private Task waitingTask;
        private CustomCoroutine waitingCoroutine;

        public CustomCoroutine(IEnumerator routine)
        {
            stack.Push(routine);
            // Taken from the constructor's routine, so it stays available after Finish clears the
            // stack.
            RootType = routine.GetType();
        }

        /// <summary>
        /// True once it has been handed to Coroutines.Begin.
        /// </summary>
        public bool Started { get; private set; }

        public bool IsDone { get; private set; }

        public object Current { get; private set; }

        internal Type RootType { get; private set; }

        public CustomCoroutine TryCatch(Action<Exception> handler)
        {
            return TryCatch<Exception>(handler);
        }

        public CustomCoroutine TryCatch<E>(Action<E> handler) where E : Exception
        {
            // Handlers are tried in the order they were added, so a general Exception handler
            // added first hides any more specific one added later.
            handlers.Add(new KeyValuePair<Type, Action<Exception>>(typeof(E), e => handler((E)e)));
            return this;
        }

        /// <summary>
        /// Ends the coroutine; the engine drops it at its next step.
        /// </summary>
        public void Stop()
        {
            if (IsDone)
            {
                return;
            }
            IsDone = true;
            if (owner != null)
            {
                owner.Remove(this);
            }
        }

        internal void Attach(Coroutines coroutines)
        {
            owner = coroutines;
            Started = true;
        }

        public bool MoveNext()
        {
            if (IsDone)
            {
                return false;
            }
            // Saved and restored in finally, so a coroutine stepped from inside another one's step
            // leaves CurrentCoroutine as it found it, even when Step throws.
            CustomCoroutine previous = owner == null ? null : owner.CurrentCoroutine;
            if (owner != null)
            {
                owner.CurrentCoroutine = this;
            }
            try
            {
                return Step();
            }
            finally
            {
                if (owner != null)
                {
                    owner.CurrentCoroutine = previous;
                }
            }
        }

        private bool Step()
        {
            while (true)
            {
                if (waitingTask != null)
                {
                    if (!waitingTask.IsCompleted)
                    {
                        // Yielding null gives the engine a one-frame wait, and the task is checked
                        // again at the next step. IsCompleted is also true for a faulted or
                        // canceled task, so those end the wait too.
                        Current = null;
                        return true;
                    }
                    waitingTask = null;
                }
                if (waitingCoroutine != null)
                {
                    if (!waitingCoroutine.IsDone)
                    {
                        Current = null;
                        return true;
                    }
                    waitingCoroutine = null;
                }
                if (stack.Count == 0)
                {
                    Finish();
                    return false;
                }

                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    // Finished first, so the coroutine is done and removed from its owner whether
                    // the exception is then handled or rethrown to the engine.
                    Finish();
                    if (!HandleException(e))
                    {
                        throw;
                    }
                    return false;
                }
                if (IsDone)
                {
                    // Stopped from inside its own step.
                    return false;
                }
                if (!moved)
                {
                    // The routine below resumes in this same step. For example, when a nested
                    // routine finishes, its parent can yield its next value at once without losing
                    // a frame.
                    stack.Pop();
                    continue;
                }

                object yielded = top.Current;
                if (yielded is Task)
                {
                    waitingTask = (Task)yielded;
                }
                else if (yielded is CustomCoroutine && ((CustomCoroutine)yielded).Started)
                {
                    waitingCoroutine = (CustomCoroutine)yielded;
                }
                else if (yielded is IEnumerator)
                {
                    // This also catches an unstarted CustomCoroutine, which then runs nested
                    // inside this one rather than on its own.
                    stack.Push((IEnumerator)yielded);
                }
                else
                {
                    // Anything else, such as a WaitForSeconds or null, is passed to the engine as
                    // this coroutine's Current.
                    Current = yielded;
                    return true;
                }
            }
        }

        private bool HandleException(Exception e)
        {
            foreach (var handler in handlers)
            {
                // Matches subclasses too, so TryCatch without a type parameter, which registers
                // Exception, catches every exception.
                if (handler.Key.IsInstanceOfType(e))
                {
                    handler.Value(e);
                    return true;
                }
            }
            return false;
        }

        private void Finish()
        {
            IsDone = true;
            stack.Clear();
            if (owner != null)
            {
                owner.Remove(this);
            }
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }
}

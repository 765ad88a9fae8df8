using System;
using System.Threading;

namespace Tallerel.Threading
{
    /// <summary>Runs an action on the first call to <see cref="Execute"/> only, however many threads call it.</summary>
    public class ExecuteOnce
    {
        private readonly Action _action;
        private int _executed;

        public ExecuteOnce(Action action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>Runs the action if no call has run it yet; returns whether this call ran it.</summary>
        public bool Execute()
        {
            // The flag is set before the action runs. An action that throws is not retried, and
            // other callers return false at once without waiting for it to finish.
            if (Interlocked.Exchange(ref _executed, 1) == 1)
            {
                return false;
            }

            _action();
            return true;
        }
    }
}

using System;
using System.Threading;

namespace Tallerel.Security
{
    /// <summary>A scope that runs an action when it is disposed (once); <c>new Disposable(() => { })</c> is a scope that does nothing.</summary>
    public sealed class Disposable : IDisposable
    {
        private Action _onDispose;

        public Disposable(Action onDispose)
        {
            _onDispose = onDispose ?? throw new ArgumentNullException(nameof(onDispose));
        }

        public void Dispose()
        {
            // The action is taken and replaced with null in one atomic step, so only the first
            // Dispose runs it, even when threads race.
            Interlocked.Exchange(ref _onDispose, null)?.Invoke();
        }
    }
}

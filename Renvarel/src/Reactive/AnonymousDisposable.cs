/*
 * Runs a wrapped action at most once, on the first Dispose.
 */
using System;
using System.Threading;

namespace Renvarel.Reactive
{
    public sealed class AnonymousDisposable : IDisposable
    {
        // mutable => not readonly; volatile to allow disposal from any thread
        private volatile Action _dispose;

        public AnonymousDisposable(Action dispose)
        {
            _dispose = dispose;
        }

        public bool IsDisposed => _dispose == null;

        public void Dispose()
        {
            // The atomic swap to null hands the action to one caller only; later calls find null
            // and do nothing.
            var dispose = Interlocked.Exchange(ref _dispose, null);
            dispose?.Invoke();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Renvarel.Concurrent
{
    /// <summary>
    /// Abstract class to be modeled on by the AsyncManualResetEvent and AsyncAutoResetEvent.  This class provides two methods
    /// that must be implemented: Set() and WaitAsync() (and correspondingly, Reset()) that are responsible for the programming
    /// model used in asynchronous awaiting with threading events.
    /// </summary>
    /// <typeparam name="T">The type of object to return when the event has completed.</typeparam>
    [Obsolete("Please use the AsyncEx library instead https://github.com/StephenCleary/AsyncEx")]
    public abstract class AsyncEventWaitHandle<T>
    {
        /// <summary>
        /// Volatile so IsSet reads from outside the lock see the latest value.
        /// </summary>
        protected volatile bool IsSetInternal;
        protected T Result { get; set; }
        protected List<TaskCompletionSource<T>> WaitQueue { get; }
        /// <summary>
        /// Guards WaitQueue and, in the auto reset event, the pairing of Result with IsSetInternal.
        /// </summary>
        protected object WaitQueueLock = new object();

        /// <summary>
        /// Whether the threading event has been set or finished its operation and returned the result of its operation.
        /// </summary>
        public bool IsSet => IsSetInternal;
        
        /// <summary>
        /// Protected constructor used by descendent classes to instantiate the event handler with a set flag value.
        /// </summary>
        /// <param name="isSet">Whether the event handler is automatically set or not.</param>
        internal AsyncEventWaitHandle(bool isSet = false)
        {
            IsSetInternal = isSet;
            WaitQueue = new List<TaskCompletionSource<T>>();
        }

        /// <summary>
        /// Sets a threading event so that when awaited, the task is resumed.
        /// </summary>
        /// <param name="result">Value to pass to the awaiter.</param>
        public abstract void Set(T result = default);
        
        /// <summary>
        /// Awaitable method for a threading event.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public abstract Task<T> WaitAsync(CancellationToken? cancellationToken = null);

        /// <summary>
        /// Resets the threading event and allows awaiting methods to execute once the signal has been set.
        /// </summary>
        public virtual void Reset()
        {
            // Does not take the lock and does not touch queued waiters.
            Result = default;
            IsSetInternal = false;
        }

        /// <summary>
        /// Cancels task execution for a given waiter.
        /// </summary>
        protected void RemoveWaiter(TaskCompletionSource<T> waiter)
        {
            lock (WaitQueueLock)
            {
                WaitQueue.Remove(waiter);
                // TrySetCanceled is used because the waiter may already have a result.
                waiter.TrySetCanceled();
            }
        }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Renvarel.Concurrent
{
    /// <summary>
    /// Threading primitive that will stay in the "set" state once a waiting task is resumed.  In order to reset this primitive it must
    /// be reset manually from code.
    /// </summary>
    /// <typeparam name="T">Type to return when the task is resumed.</typeparam>
    [Obsolete("Please use the AsyncEx library instead https://github.com/StephenCleary/AsyncEx")]
    public sealed class AsyncManualResetEvent<T> : AsyncEventWaitHandle<T>
    {
        /// <summary>
        /// Creates a new AsyncManualResetEvent object instance with a type and a specified isSet value.
        /// </summary>
        /// <param name="isSet">Whether the event starts in a set or reset state.</param>
        public AsyncManualResetEvent(bool isSet = false) : base(isSet) { }

        /// <summary>
        /// Sets the threading event and resumes awaiters.
        /// </summary>
        /// <param name="result">Value to pass to the awaiter.</param>
        public override void Set(T result = default(T))
        {
            // Result and the flag are set before waiters are released, so a WaitAsync that sees
            // IsSet returns without queuing.
            Result = result;
            IsSetInternal = true;

            // Lock the wait queue and execute operation.  When this synchronous statement is complete, all operating tasks have their operations queued for execution.
            lock (WaitQueueLock)
            {
                if (WaitQueue.Count > 0)
                {
                    // Every queued waiter receives the same result.
                    foreach (TaskCompletionSource<T> waiter in WaitQueue)
                        waiter.SetResult(result);  // Resume all waiting methods and resume their awaiter.

                    WaitQueue.Clear();  // All tasks have been resumed and their operations are queued to execute, clear out the queue.
                    // Releases list storage once a burst of waiters has been served.
                    WaitQueue.TrimExcess();
                }
            }
        }

        /// <summary>
        /// Awaitable method for a threading event.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token used to cancel task execution upon this threading event.</param>
        /// <returns></returns>
        public override Task<T> WaitAsync(CancellationToken? cancellationToken = null)
        {
            cancellationToken?.ThrowIfCancellationRequested();

            // Checked and queued under the lock, so a Set cannot slip in between and leave this
            // waiter queued until the next Set.
            lock (WaitQueueLock)
            {
                if (IsSet)
                    return Task.FromResult(Result);

                var newTask = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

                // Queued before the registration, so a token cancelled in between still removes it;
                // the registration is released once the wait ends.
                WaitQueue.Add(newTask);
                if (cancellationToken != null)
                {
                    var registration = cancellationToken.Value.Register(() => RemoveWaiter(newTask));
                    newTask.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
                }

                return newTask.Task;
            }
        }
    }
}

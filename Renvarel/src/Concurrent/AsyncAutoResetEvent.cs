using System;
using System.Threading;
using System.Threading.Tasks;

namespace Renvarel.Concurrent
{
    /// <summary>
    /// A threading primitive used for resuming a task once it has been either manually reset, or resets automatically
    /// after waiting on the signal set.
    /// </summary>
    /// <typeparam name="T">Type to pass from the setter to the handler.</typeparam>
    [Obsolete("Please use the AsyncEx library instead https://github.com/StephenCleary/AsyncEx")]
    public sealed class AsyncAutoResetEvent<T> : AsyncEventWaitHandle<T>
    {
        /// <summary>
        /// Creates a new instance of an AsyncAutoResetEvent with a specified type and a set flag.
        /// </summary>
        /// <param name="isSet">Whether to set the event by default.</param>
        public AsyncAutoResetEvent(bool isSet = false) : base(isSet) { }

        /// <summary>
        /// Sets the event to signify that a task may resume.
        /// </summary>
        /// <param name="result">Object passed to the awaiter.</param>
        public override void Set(T result = default(T))
        {
            // Each Set releases at most one waiter, the oldest, in order of arrival.
            lock (WaitQueueLock)
            {
                if (WaitQueue.Count > 0)
                {
                    // Resume the first task in the queue and switch contexts.
                    TaskCompletionSource<T> waiter = WaitQueue[0];
                    WaitQueue.RemoveAt(0);  // Remove the first task in the queue.
                    // RunContinuationsAsynchronously on the waiter keeps its continuation from
                    // running inline while the lock is held.
                    waiter.SetResult(result);  // Set the passed result and resume the awaiter.
                }
                else
                {
                    // Lock the auto reset event out, no more tasks should be added to the queue.
                    IsSetInternal = true;
                    // With no waiters the result is kept for the next WaitAsync; a second Set
                    // before that replaces it.
                    this.Result = result;  // Sets the passed result for the next await statement to receive.
                }
            }
        }

        /// <summary>
        /// Waits asynchronously until the event is set.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>The object sent by the event when set.</returns>
        public override Task<T> WaitAsync(CancellationToken? cancellationToken = null)
        {
            lock (WaitQueueLock)
            {
                // A token that is already cancelled throws here instead of returning a cancelled
                // task.
                cancellationToken?.ThrowIfCancellationRequested();

                // If there's a result for this async auto reset event, consume it and reset the auto reset event.
                // IsSet is locked out until the task is completed.
                if (IsSet)
                {
                    // Taking the stored result clears the set state, so only one waiter gets it.
                    IsSetInternal = false;
                    T result = Result;
                    Result = default(T);
                    return Task.FromResult(result);
                }
                else
                {
                    // Create a new task, order it to execute before next continuation starting.
                    var newTask = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                    
                    WaitQueue.Add(newTask);  // Add to the event queue.

                    // Registered after queuing, so a token cancelled in between still removes the
                    // waiter; the registration is released once the wait ends.
                    if (cancellationToken != null)
                    {
                        var registration = cancellationToken.Value.Register(() => RemoveWaiter(newTask));  // Cancel handler.
                        newTask.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
                    }

                    return newTask.Task;  // Return task.
                }
            }
        }
    }
}

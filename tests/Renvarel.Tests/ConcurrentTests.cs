/*
 * Checks AsyncAutoResetEvent and AsyncManualResetEvent: which waiters a Set releases and with what
 * value, what a Set with no waiter leaves behind, and that Reset makes new waits pend. It also
 * checks that cancelling a token ends pending waits as cancelled, and that finished waits are not
 * kept alive by a token that outlives them.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Renvarel.Concurrent;
using Xunit;

#pragma warning disable CS0618 // the events are marked obsolete in favour of another library

namespace Renvarel.Tests
{
    public class ConcurrentTests
    {
        [Fact]
        public async Task AutoResetReleasesOneWaiterASetAndKeepsAnEarlySet()
        {
            var auto = new AsyncAutoResetEvent<int>();
            var first = auto.WaitAsync();
            var second = auto.WaitAsync();

            // One Set completes only the earlier of two waits and hands it the set value.
            auto.Set(1);
            Assert.Equal(1, await first);
            Assert.False(second.IsCompleted);
            auto.Set(2);
            Assert.Equal(2, await second);

            // With no waiter the Set is kept, so the next wait completes at once and clears it.
            auto.Set(3);
            Assert.True(auto.IsSet);
            Assert.Equal(3, await auto.WaitAsync());
            Assert.False(auto.IsSet);
        }

        [Fact]
        public async Task ManualResetReleasesAllUntilReset()
        {
            var manual = new AsyncManualResetEvent<string>();
            var first = manual.WaitAsync();
            var second = manual.WaitAsync();

            // A manual Set releases every pending wait, and later waits too, until Reset.
            manual.Set("go");
            Assert.Equal(new[] { "go", "go" }, await Task.WhenAll(first, second));
            Assert.Equal("go", await manual.WaitAsync());

            manual.Reset();
            Assert.False(manual.WaitAsync().IsCompleted);
        }

        [Fact]
        public async Task CancelledWaitsEndCancelled()
        {
            using (var cancellation = new CancellationTokenSource())
            {
                var auto = new AsyncAutoResetEvent<int>().WaitAsync(cancellation.Token);
                var manual = new AsyncManualResetEvent<int>().WaitAsync(cancellation.Token);
                cancellation.Cancel();

                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => auto);
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => manual);
            }
        }

        [Fact]
        public async Task EndedWaitsLetGoOfALongLivedToken()
        {
            using (var cancellation = new CancellationTokenSource())
            {
                // The loop collects up to 100 times, 10 ms apart, to give the collector and
                // finalizers time. The waits must become collectable while the token source is
                // still alive.
                var waits = EndedWaits(cancellation.Token);
                for (var i = 0; i < 100 && waits.Any(w => w.IsAlive); i++)
                {
                    await Task.Delay(10);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                Assert.DoesNotContain(waits, w => w.IsAlive);
            }
        }

        /// <summary>
        /// Kept out of line so the tasks' strong references end with this frame and only the weak
        /// references reach the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference[] EndedWaits(CancellationToken token)
        {
            var auto = new AsyncAutoResetEvent<int>();
            var manual = new AsyncManualResetEvent<int>();
            var waits = new[] { auto.WaitAsync(token), manual.WaitAsync(token) };
            auto.Set(1);
            manual.Set(1);
            Task.WaitAll(waits);
            return waits.Select(w => new WeakReference(w)).ToArray();
        }
    }
}

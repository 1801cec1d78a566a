using System;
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

            auto.Set(1);
            Assert.Equal(1, await first);
            Assert.False(second.IsCompleted);
            auto.Set(2);
            Assert.Equal(2, await second);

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
    }
}

/*
 * Tests AnonymousDisposable and WeakObservableBase from Renvarel.Reactive: the dispose action runs
 * only once, and a minimal subclass tracks its subscribe and unsubscribe calls.
 */
using System;
using System.Linq;
using Renvarel.Reactive;
using Xunit;

namespace Renvarel.Tests
{
    public class ReactiveTests
    {
        /// <summary>
        /// Observer and OtherObserver do nothing, and only their types differ. Source accepts only
        /// Observer, so OtherObserver tests the rejected case.
        /// </summary>
        private class Observer : IObserver<int>
        {
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(int value) { }
        }

        private class OtherObserver : IObserver<int>
        {
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(int value) { }
        }

        // The library leaves the observable itself to its callers; this one only counts observers.
        private class Source : WeakObservableBase<int, Observer>
        {
            /// <summary>
            /// Observers is enumerated on each read, so Count reflects the current subscriptions.
            /// </summary>
            public int Count => Observers.Count();
        }

        [Fact]
        public void AnonymousDisposableRunsItsActionOnce()
        {
            var runs = 0;
            var disposable = new AnonymousDisposable(() => runs++);

            disposable.Dispose();
            // The second Dispose must not run the action again.
            disposable.Dispose();
            Assert.Equal(1, runs);
            Assert.True(disposable.IsDisposed);
        }

        [Fact]
        public void WeakObservableHandsOutAnUnsubscribingDisposable()
        {
            var source = new Source();
            var observer = new Observer();

            var subscription = source.Subscribe(observer);
            Assert.Equal(1, source.Count);
            subscription.Dispose();
            Assert.Equal(0, source.Count);
            // Both a subscriber of the wrong observer type and null get null back instead of an
            // exception, and neither is added.
            Assert.Null(source.Subscribe(new OtherObserver()));
            Assert.Null(source.Subscribe(null));
            Assert.Equal(0, source.Count);
        }
    }
}

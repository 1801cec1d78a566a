using System;
using System.Collections.Generic;

namespace Renvarel.Reactive
{
    /// <summary>
    /// Base type for <see cref="IObservable{T}"/> types using <see cref="IObserver{T}"/> instances stored via weak refs.
    /// </summary>
    /// <typeparam name="T">Type of underlying data encapsulated in this type.</typeparam>
    /// <typeparam name="TObserver">Concrete type of underlying observer held as weak reference.<br/>
    /// This allows strong typing on registered observers - to customize add methods, etc.
    /// </typeparam>
    /// <remarks>
    /// If T is changed to T&lt;in TInput>, this type can be covariant to TInput - allowing for a form of chaining && composition
    /// </remarks>
    public abstract class WeakObservableBase<T, TObserver> : IObservable<T>
        where TObserver : class, IObserver<T>
    {
        /// <summary>
        /// Entries hold weak references, so an observer that nobody else holds may be collected
        /// while its entry stays in the list until its disposable is used.
        /// </summary>
        private readonly List<WeakReference<TObserver>> _observers = new List<WeakReference<TObserver>>();

        protected IEnumerable<WeakReference<TObserver>> Observers => _observers;

        #region IObservable<T>

        /// <summary>
        /// Subscribes the given <see cref="IObserver{T}"/> to <typeparamref name="T"/> broadcasts and names a callback action to use when that observer is unsubscribed.
        /// </summary>
        /// <param name="observer">Observer instance to register for broadcasts</param>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            // An observer that is not a TObserver is refused and gets null instead of a
            // disposable, so callers must check the result.
            if (observer == null
                || !(observer is TObserver typedObserver))
            {
                return null;
            }

            var observerRef = new WeakReference<TObserver>(typedObserver);
            _observers.Add(observerRef);
            // Disposing removes this exact reference object, so an observer subscribed twice needs
            // both disposables to be disposed.
            return new AnonymousDisposable(() => { _observers.Remove(observerRef); });
        }

        #endregion
    }
}

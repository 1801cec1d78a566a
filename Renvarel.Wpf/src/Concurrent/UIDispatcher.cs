/*
 * Runs delegates on the dispatcher of Application.Current, the WPF application's UI thread, so
 * callers on other threads can touch UI objects. Invoke waits for the delegate to finish,
 * BeginInvoke queues it and returns the DispatcherOperation, and the async methods return a task
 * that completes once the queued delegate has run.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Renvarel.Wpf.Concurrent
{
    public static class UIDispatcher
    {
        public static void Invoke(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }
        public static void Invoke<T>(Action<T> action, T arg)
        {
            Application.Current.Dispatcher.Invoke(action, arg);
        }
        public static T Invoke<T>(Func<T> action)
        {
            return Application.Current.Dispatcher.Invoke(action);
        }
        
        public static async Task InvokeAsync(Action action)
        {
            await Application.Current.Dispatcher.BeginInvoke(action);
        }
        public static async Task InvokeAsync<T>(Action<T> action, T arg)
        {
            // ConfigureAwait(false) lets the rest of this method resume on any thread rather than
            // on the caller's context.
            await Application.Current.Dispatcher.BeginInvoke(action, arg).Task.ConfigureAwait(false);
        }
        public static async Task<T> InvokeAsync<T>(Func<T> action)
        {
            var operation = Application.Current.Dispatcher.BeginInvoke(action);
            await operation.Task.ConfigureAwait(false);
            // Result is typed object, so a null or non-T result yields default(T) instead of
            // throwing on the cast.
            if (operation.Result is T)
                return (T)operation.Result;
            return default(T);
        }
        
        public static DispatcherOperation BeginInvoke(Action action)
        {
            return Application.Current.Dispatcher.BeginInvoke(action);
        }
        public static DispatcherOperation BeginInvoke<T>(Action<T> action, T arg)
        {
            return Application.Current.Dispatcher.BeginInvoke(action, arg);
        }
        public static async Task BeginInvokeAsync(Action action)
        {
            await Application.Current.Dispatcher.BeginInvoke(action).Task.ConfigureAwait(false);
        }
        public static T BeginInvoke<T>(Func<T> action)
        {
            var operation = Application.Current.Dispatcher.BeginInvoke(action);
            // Wait blocks the calling thread until the queued delegate has run, so this returns
            // synchronously despite its name.
            operation.Wait();
            if (operation.Result is T)
                return (T)operation.Result;
            return default(T);
        }
        public static async Task<T> BeginInvokeAsync<T>(Func<T> action)
        {
            var operation = Application.Current.Dispatcher.BeginInvoke(action);
            await operation.Task.ConfigureAwait(false);
            if (operation.Result is T)
                return (T)operation.Result;
            return default(T);
        }
    }
}

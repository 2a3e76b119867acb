using System;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared
{
    public static class TaskExtensions
    {
        /// <summary>Fire and forget: a failure is logged, a cancellation ignored.</summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                    ApplicationLog.WriteError(t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public static class ObservableExtensions
    {
        /// <summary>An exception from the handler is logged and the subscription stays.</summary>
        public static IDisposable SafeSubscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new SafeObserver<T>(onNext));
        }

        private sealed class SafeObserver<T> : IObserver<T>
        {
            private readonly Action<T> _onNext;

            public SafeObserver(Action<T> onNext)
            {
                _onNext = onNext;
            }

            public void OnNext(T value)
            {
                try
                {
                    _onNext(value);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }

            public void OnError(Exception error) => ApplicationLog.WriteError(error);

            public void OnCompleted()
            {
            }
        }
    }
}

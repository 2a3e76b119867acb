using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.AsyncHelpers
{
    /// <summary>A lock that can be awaited; the holder releases it by disposing what it got.</summary>
    public class AsyncLock
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>Null when the lock could not be taken within the timeout (TimeSpan.Zero only probes).</summary>
        public async Task<IDisposable> TryLockAsync(TimeSpan timeout)
        {
            return await _semaphore.WaitAsync(timeout).ConfigureAwait(false) ? new Releaser(_semaphore) : null;
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim _semaphore;

            public Releaser(SemaphoreSlim semaphore)
            {
                _semaphore = semaphore;
            }

            public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
        }
    }

    public static class WaitHandleExtensions
    {
        /// <summary>Sets the event; an event that is already disposed is left alone.</summary>
        public static void SafeSet(this EventWaitHandle handle)
        {
            try
            {
                handle.Set();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Completes when the handle is signalled; throws TimeoutException after the timeout, or when the token is cancelled.</summary>
        public static async Task WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken cancellationToken)
        {
            var signalled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (_, timedOut) => signalled.TrySetResult(!timedOut), null, timeout, true);
            try
            {
                using (cancellationToken.Register(() => signalled.TrySetCanceled(cancellationToken)))
                {
                    if (!await signalled.Task.ConfigureAwait(false))
                        throw new TimeoutException();
                }
            }
            finally
            {
                registration.Unregister(null);
            }
        }
    }
}

using System;
using System.Threading;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>Runs its action on the first Dispose only.</summary>
    public sealed class Disposable : IDisposable
    {
        private Action _onDispose;

        public Disposable(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose() => Interlocked.Exchange(ref _onDispose, null)?.Invoke();
    }
}

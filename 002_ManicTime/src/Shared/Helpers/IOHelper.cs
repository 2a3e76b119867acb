using System;
using System.IO;
using System.Threading;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        private const int Attempts = 5;
        private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(100);

        /// <summary>Runs the action again after an IOException (a file another process is writing), at most five times.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < Attempts)
                {
                    Thread.Sleep(RetryDelay);
                }
            }
        }
    }
}

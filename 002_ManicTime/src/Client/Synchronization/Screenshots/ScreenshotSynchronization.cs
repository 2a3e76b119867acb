using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Synchronization.Screenshots
{
    public enum ScreenshotSynchronizationExceptionStatus
    {
        ServerUnreachable,
        InvalidCredentials
    }

    public class ScreenshotSynchronizationException : Exception
    {
        public ScreenshotSynchronizationException(ScreenshotSynchronizationExceptionStatus exceptionStatus, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ExceptionStatus = exceptionStatus;
        }

        public ScreenshotSynchronizationExceptionStatus ExceptionStatus { get; }
    }

    /// <summary>Sets up sending screenshots to the server.</summary>
    public class ScreenshotSynchronizationConfigurationService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(ScreenshotSynchronizationConfigurationService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}

/*
 * At startup, opens the accessibility-permission window when this process is not trusted for
 * accessibility and the user has not turned that view off. The checks run on the calling thread,
 * while opening the window is posted to the synchronization context. The controller is wrapped in
 * Lazy and first read inside the posted callback, so it is built only when the window is actually
 * needed, and on that thread. An error while opening is logged rather than failing startup, and
 * StopAsync has nothing to undo.
 */
using ManicTime.Mac.AssistiveView;
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Mac
{
    internal class CheckAssistiveAccessService : IStartupService
    {
        private readonly SynchronizationContext _synchronizationContext;
        private readonly Lazy<AssistiveViewController> _assistiveViewController;
        private readonly GlobalAppSettings _globalAppSettings;

        public CheckAssistiveAccessService(SynchronizationContext synchronizationContext, Lazy<AssistiveViewController> assistiveViewController, GlobalAppSettings globalAppSettings)
        {
            _synchronizationContext = synchronizationContext;
            _assistiveViewController = assistiveViewController;
            _globalAppSettings = globalAppSettings;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // The setting is tested first, so the native trust call is skipped entirely when the
            // view has been turned off.
            if (_globalAppSettings.GetSnapshot().Get<bool>("tracking.dontShowAccessibilityView") == false && !NativeFunctions.IsProcessTrustedWithOptions())
            {
                _synchronizationContext.Post(_ =>
                {
                    try
                    {
                        WindowHelper.OpenTopWindowInOrder(_assistiveViewController.Value);
                    }
                    catch (Exception ex)
                    {
                        // The posted callback runs after StartAsync has already returned Success,
                        // so an exception here could not reach startup; it is only logged.
                        ApplicationLog.WriteError(ex);
                    }
                }, null);
            }

            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    }
}

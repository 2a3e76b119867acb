using Oblatix.ManicTime.Shared.AppSettings;

namespace Plugins.Mac.MacTracker.PreventUserIdle
{
    /// <summary>"tracking.observeApplicationPreventingSleep": whether an application that keeps the Mac awake is watched.</summary>
    public static class PreventUserIdleSettingsExtensions
    {
        private const string ObserveApplicationPreventingSleep = "tracking.observeApplicationPreventingSleep";

        public static bool GetObserveApplicationPreventingSleep(this IGlobalAppSettingsSnapshot snapshot)
            => snapshot.Get<bool>(ObserveApplicationPreventingSleep);

        public static bool CanUpdateObserveApplicationPreventingSleep(this IGlobalAppSettingsSnapshot snapshot)
            => snapshot.CanUpdate(ObserveApplicationPreventingSleep);

        public static void SetObserveApplicationPreventingSleep(this IGlobalAppSettingsUpdater updater, bool value)
            => updater.Update(ObserveApplicationPreventingSleep, value);
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.ObservableClocks;
using Oblatix.ManicTime.Shared.Time;

namespace ManicTime.Client.Away.SuspendAwayNotification
{
    /// <summary>
    /// Forever stores "forever". Monday and Tomorrow store a day computed from the shifted date.
    /// </summary>
    public enum SuspendAwayNotificationUntil
    {
        Forever,
        Monday,
        Tomorrow
    }

    /// <summary>
    /// Suspends the away window until a working day, or for ever. The setting holds "forever", the first
    /// day (yyyy-MM-dd) that is no longer suspended, or "" when nothing is suspended.
    /// </summary>
    public class SuspendAwayNotificationService
    {
        internal const string SettingKey = "privacyAndNotifications.suspendAwayNotificationUntil";
        internal const string Forever = "forever";

        private readonly GlobalAppSettings _appSettings;

        public SuspendAwayNotificationService(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public Task SuspendAwayNotificationAsync(SuspendAwayNotificationUntil until, CancellationToken cancellationToken)
        {
            // The day counts from the configured day-start shift, not from midnight.
            var today = SharedDateTimeHelper.Date(ObservableClock.Now, _appSettings.GetSnapshot().GetDayStartShift());
            // The +6 keeps the left operand non-negative, as C# % keeps the dividend's sign.
            // Saturday (6): (1 - 6 + 6) % 7 + 1 = 2 days; Sunday (0): 1 day; Monday (1): 7 days.
            var value = until switch
            {
                SuspendAwayNotificationUntil.Forever => Forever,
                SuspendAwayNotificationUntil.Tomorrow => today.AddDays(1).ToString(),
                // The next Monday, a week ahead on a Monday.
                _ => today.AddDays(((int)DayOfWeek.Monday - (int)today.DayOfWeek + 6) % 7 + 1).ToString()
            };
            return SaveAsync(value, cancellationToken);
        }

        /// <summary>
        /// An empty value matches the default, so nothing is suspended.
        /// </summary>
        public Task ResumeAwayNotificationAsync(CancellationToken cancellationToken) => SaveAsync(string.Empty, cancellationToken);

        private async Task SaveAsync(string value, CancellationToken cancellationToken)
        {
            // The updater is disposed even when the commit throws or is cancelled.
            using var updater = await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
            updater.Update(SettingKey, value);
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    public static class SuspendAwayNotificationSettingsExtensions
    {
        /// <summary>True while a suspension covers the working day.</summary>
        public static bool ShouldSuspendAwayNotificationForDate(this IGlobalAppSettingsSnapshot snapshot, Date localDate)
        {
            var until = snapshot.Get<string>(SuspendAwayNotificationService.SettingKey);
            // The stored day is the first one not suspended: with Monday stored, Sunday is
            // suspended and Monday is not. A value that is neither "forever" nor a parsable day,
            // such as "", suspends nothing.
            return until == SuspendAwayNotificationService.Forever || (Date.TryParse(until, out var untilDate) && localDate < untilDate);
        }
    }
}

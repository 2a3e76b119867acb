using System;
using System.Collections.Generic;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ConfigurationWizard.DeviceSelectionView
{
    public interface IDeviceSelectionConfigurationView : IConfigurationView
    {
    }

    /// <summary>
    /// Each name pairs the chosen publish action with the state the server already has for the
    /// device.
    /// </summary>
    public enum DeviceSelectionDialogPrompt
    {
        PublishAsNewDevice_DeviceAlreadyKnown,
        PublishAsExistingDevice_DeviceAlreadyKnown,
        PublishAsExistingDevice_DeviceAlreadyPublished
    }

    /// <summary>A device (environment) the server knows.</summary>
    public class DeviceEnvironment
    {
        public string EnvironmentId { get; init; }

        public string DisplayName { get; init; }

        public DateTimeOffset LastUpdateTime { get; init; }
    }

    /// <summary>
    /// As a record, states can be copied with `with`. Equality compares Environments by reference,
    /// not by its items.
    /// </summary>
    public record DeviceSelectionViewPreferences
    {
        public bool Skip { get; init; }

        public bool ShowTagMergeWarning { get; init; }

        public IEnumerable<DeviceEnvironment> Environments { get; init; }

        /// <summary>
        /// Null means no prompt is shown.
        /// </summary>
        public DeviceSelectionDialogPrompt? ShowPrompt { get; init; }

        /// <summary>Set on the state a confirmation returns when taking the device over needs the user's yes.</summary>
        public bool ShowTakeoverPromptOnConfirm { get; init; }
    }
}

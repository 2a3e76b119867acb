using System.Collections.Generic;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Synchronization;

namespace ManicTime.Client.ConfigurationWizard.PublishSettingsView
{
    public interface IPublishSettingsConfigurationView : IConfigurationView
    {
    }

    /// <summary>A page that can end its step with another response than a plain quit.</summary>
    public interface IOverrideResponseAction
    {
        ConfigurationResponseAction? CustomResponseAction { get; }
    }

    public class PublishSettingsViewPreferences
    {
        public bool Skip { get; init; }

        public bool ShowTagMergeWarning { get; init; }

        public IEnumerable<SettingsServerTimeline> AvailableTimelines { get; init; }

        /// <summary>The schema names of the timelines that are published.</summary>
        public IEnumerable<string> PublishTimelineTypes { get; init; }

        public bool CanUpdateTimelines { get; init; }

        public bool PublishScreenshots { get; init; }

        public bool CanUpdatePublishScreenshots { get; init; }

        public bool ShowPublishScreenshots { get; init; }

        public bool ShowEditServerCommands { get; init; }
    }
}

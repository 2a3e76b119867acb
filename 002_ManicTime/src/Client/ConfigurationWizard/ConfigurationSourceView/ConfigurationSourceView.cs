using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ConfigurationWizard.ConfigurationSourceView
{
    /// <summary>
    /// Has no members of its own; it marks the source page's view.
    /// </summary>
    public interface IConfigurationSourceConfigurationView : IConfigurationView
    {
    }

    /// <summary>Where the configuration comes from.</summary>
    public enum ConfigurationSource
    {
        Local,
        Server,
        Cloud
    }

    public class ConfigurationSourceViewPreferences
    {
        /// <summary>
        /// When set, the page is not shown and PredeterminedConfigurationSource is taken.
        /// </summary>
        public bool Skip { get; init; }

        /// <summary>The source confirmed when the page is skipped.</summary>
        public ConfigurationSource PredeterminedConfigurationSource { get; init; }

        public bool DisableLocalSourceOption { get; init; }

        public bool DisableServerSourceOption { get; init; }

        public bool DisableCloudSourceOption { get; init; }
    }
}

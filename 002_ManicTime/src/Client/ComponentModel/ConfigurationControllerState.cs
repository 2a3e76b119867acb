using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ComponentModel
{
    /// <summary>The state of the wizard's step controller: what is gathered, and the page on show with its buttons.</summary>
    public class ConfigurationControllerState
    {
        public ConfigurationWizard.Configuration.ConfigurationState.ConfigurationState State { get; init; }

        /// <summary>Null before the first page.</summary>
        public ConfigurationPage? Page { get; init; }

        public ConfigurationButtons ButtonConfiguration { get; init; }

        /// <summary>What quitting the page on show does.</summary>
        public ConfigurationResponseAction ResponseAction { get; init; }
    }
}

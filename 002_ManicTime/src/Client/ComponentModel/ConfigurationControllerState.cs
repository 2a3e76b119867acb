using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ComponentModel
{
    /// <summary>The state of the wizard's step controller: the buttons of the page on show.</summary>
    public class ConfigurationControllerState
    {
        public ConfigurationButtons ButtonConfiguration { get; init; }
    }
}

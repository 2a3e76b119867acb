using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing;

namespace ManicTime.Client.ConfigurationWizard.FinishConfigurationView
{
    public interface IFinishConfigurationView : IConfigurationView
    {
    }

    public class FinishViewPreferences
    {
        public bool Skip { get; init; }

        /// <summary>Why the licence could not be saved; shown before anything else.</summary>
        public LicenseError? LicenseError { get; init; }
    }
}

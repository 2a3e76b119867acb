using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView
{
    public interface IServerCredentialsConfigurationView : IConfigurationView
    {
    }

    /// <summary>
    /// All values are init-only. The two Disable flags lock the server and user fields of the form.
    /// </summary>
    public class CredentialsViewPreferences
    {
        public string Url { get; init; }

        public string Username { get; init; }

        public string Password { get; init; }

        public bool DisableEditServer { get; init; }

        public bool DisableEditUser { get; init; }
    }
}

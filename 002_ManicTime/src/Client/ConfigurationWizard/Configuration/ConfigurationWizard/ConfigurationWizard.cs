using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.Licensing;

namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard
{
    /// <summary>The button layouts of a wizard page.</summary>
    public enum ConfigurationButtons
    {
        Next,
        Ok,
        OkOnly,
        Back,
        PrevNext,
        Exit,
        BackOnly
    }

    /// <summary>What the user asked for: the positive button moves on, the negative one quits.</summary>
    public enum ConfigurationRequestAction
    {
        MoveNext,
        Quit
    }

    /// <summary>What quitting a page does: nothing more than quitting, or going back to edit the server connection.</summary>
    public enum ConfigurationResponseAction
    {
        None,
        EditServerConfiguration
    }

    public enum ConfigurationPage
    {
        ConfigurationSource,
        LocalLicense,
        CloudCredentials,
        ServerCredentials,
        DeviceSelection,
        PublishSettings,
        Finish
    }

    /// <summary>Orders the wizard's pages for each configuration mode and tells how the wizard ends.</summary>
    public class ConfigurationWizardController
    {
        private readonly IObservableLicenseStatus _licenseStatus;

        public ConfigurationWizardController(IObservableLicenseStatus licenseStatus)
        {
            _licenseStatus = licenseStatus;
        }

        /// <summary>False when ending the wizard now leaves no valid licence, so the application shuts down.</summary>
        public bool IsLicensed => _licenseStatus.LicenseStatus.IsValid();

        public ConfigurationState.ConfigurationState Start(ConfigurationMode mode, ConfigurationOpenReason openReason)
            => new ConfigurationState.ConfigurationState { Mode = mode, OpenReason = openReason };

        /// <summary>
        /// The page after the given one (null: the first), or the credentials page when a page asks to edit the
        /// server connection; null when the wizard is done.
        /// </summary>
        public ConfigurationPage? GetNextPage(ConfigurationState.ConfigurationState state, ConfigurationPage? page, ConfigurationResponseAction response = ConfigurationResponseAction.None)
        {
            var pages = GetPages(state);
            if (response == ConfigurationResponseAction.EditServerConfiguration)
                return pages.First(p => p is ConfigurationPage.ServerCredentials or ConfigurationPage.CloudCredentials);
            var index = page == null ? 0 : pages.IndexOf(page.Value) + 1;
            return index < pages.Count ? pages[index] : null;
        }

        /// <summary>The pages of the mode; where the source page comes first, the pages of the source chosen follow it.</summary>
        private static List<ConfigurationPage> GetPages(ConfigurationState.ConfigurationState state) => state.Mode switch
        {
            ConfigurationMode.License => [ConfigurationPage.LocalLicense, ConfigurationPage.Finish],
            ConfigurationMode.Server => [.. ServerPages(ConfigurationPage.ServerCredentials), ConfigurationPage.Finish],
            _ => [ConfigurationPage.ConfigurationSource, .. SourcePages(state.ConfigurationSource), ConfigurationPage.Finish]
        };

        private static IEnumerable<ConfigurationPage> SourcePages(ConfigurationSource? source) => source switch
        {
            ConfigurationSource.Local => [ConfigurationPage.LocalLicense],
            ConfigurationSource.Server => ServerPages(ConfigurationPage.ServerCredentials),
            ConfigurationSource.Cloud => ServerPages(ConfigurationPage.CloudCredentials),
            _ => []
        };

        /// <summary>On the server path the licence page follows the credentials; a cloud sign-in brings its own licence.</summary>
        private static ConfigurationPage[] ServerPages(ConfigurationPage credentials) => credentials == ConfigurationPage.ServerCredentials
            ? [credentials, ConfigurationPage.LocalLicense, ConfigurationPage.DeviceSelection, ConfigurationPage.PublishSettings]
            : [credentials, ConfigurationPage.DeviceSelection, ConfigurationPage.PublishSettings];
    }

    /// <summary>A wizard page.</summary>
    public interface IConfigurationView
    {
        Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState.ConfigurationState state, CancellationToken cancellationToken);

        Task<ConfigurationState.ConfigurationState> ConfirmAsync(ConfigurationState.ConfigurationState state, CancellationToken cancellationToken);
    }

    /// <summary>How a page is shown: skipped, or loaded with its buttons and response.</summary>
    public class ViewConfigurationResult
    {
        public static readonly ViewConfigurationResult Skip = new ViewConfigurationResult(null, null);

        private ViewConfigurationResult(ConfigurationButtons? buttons, ConfigurationResponseAction? action)
        {
            Buttons = buttons;
            Action = action;
        }

        public ConfigurationButtons? Buttons { get; }

        public ConfigurationResponseAction? Action { get; }

        public static ViewConfigurationResult LoadWithConfiguration(ConfigurationButtons buttons, ConfigurationResponseAction action)
            => new ViewConfigurationResult(buttons, action);
    }
}

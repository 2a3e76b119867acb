using System.Threading;
using System.Threading.Tasks;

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

    public enum ConfigurationResponseAction
    {
        EditServerConfiguration
    }

    /// <summary>Orders the wizard's pages for each configuration mode.</summary>
    public class ConfigurationWizardController
    {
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

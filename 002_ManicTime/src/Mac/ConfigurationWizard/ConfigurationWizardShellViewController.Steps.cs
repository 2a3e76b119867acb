using System;
using System.Threading.Tasks;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Mac.ConfigurationWizard;

public partial class ConfigurationWizardShellViewController
{
    private const string StepsIssue = "Licensing, the configuration wizard, and the About window";

    /// <summary>Starts the wizard over for the mode and reason it was opened with.</summary>
    private void ResetControllerState() => throw new NotImplementedException(StepsIssue);

    /// <summary>Runs one step (confirm the page on show, configure and show the next), holding the step lock.</summary>
    private Task DoMoveNextAsync(ConfigurationRequestAction requestAction) => throw new NotImplementedException(StepsIssue);
}

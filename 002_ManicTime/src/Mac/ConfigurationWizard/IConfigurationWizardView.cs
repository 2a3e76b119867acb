namespace ManicTime.Mac.ConfigurationWizard
{
    /// <summary>Marks the root view of a wizard page, so that the shell finds the page on show.</summary>
    public interface IConfigurationWizardView
    {
    }
}

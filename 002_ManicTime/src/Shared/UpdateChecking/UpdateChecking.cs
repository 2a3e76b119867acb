namespace Oblatix.ManicTime.Shared.UpdateChecking
{
    /// <summary>The update check lives here; the first commit imports the namespace but names none of its types yet.</summary>
    internal static class UpdateCheckingNamespace
    {
    }
}

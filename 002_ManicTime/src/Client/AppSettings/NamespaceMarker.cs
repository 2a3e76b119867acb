namespace ManicTime.Client.AppSettings
{
    /// <summary>Makes this namespace exist: the app's files import it, and nothing else fills it.</summary>
    internal static class NamespaceMarker
    {
    }
}

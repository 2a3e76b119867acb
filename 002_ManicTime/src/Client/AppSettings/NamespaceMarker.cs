namespace ManicTime.Client.AppSettings
{
    /// <summary>Keeps this namespace, which the app imports, in the assembly until a type of its own lands here.</summary>
    internal static class NamespaceMarker
    {
    }
}

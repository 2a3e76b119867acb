namespace ManicTime.Client
{
    /// <summary>The titles of the issues that fill what is still missing.</summary>
    internal static class Issues
    {
        public const string Licensing = "Licensing, the configuration wizard, and the About window";
        public const string Server = "The server stand-in, synchronization, cloud sign-in, version check and error reports";
        public const string StartupServices = "Preferences, run at login, screenshots, the accessibility prompt and the remaining start-up services";
    }
}

namespace ManicTime.Client.RemoteLogin.OidcLogin
{
    /// <summary>Signing in to a server with OpenID Connect lives here; the first commit imports the namespace but names none of its types yet.</summary>
    internal static class OidcLoginNamespace
    {
    }
}

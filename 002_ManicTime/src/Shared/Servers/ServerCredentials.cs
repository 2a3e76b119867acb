namespace Oblatix.ManicTime.Shared.Servers
{
    /// <summary>How the client signs in to a server; each way of signing in derives from it.</summary>
    public abstract class ServerCredentials
    {
    }
}

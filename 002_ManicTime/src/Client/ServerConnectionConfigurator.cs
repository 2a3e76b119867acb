namespace ManicTime.Client
{
    /// <summary>Applies a configured server's connection (address, credentials) to the client's services.</summary>
    public class ServerConnectionConfigurator
    {
    }
}

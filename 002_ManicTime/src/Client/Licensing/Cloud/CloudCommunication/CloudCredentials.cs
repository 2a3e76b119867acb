using Oblatix.ManicTime.Shared.Servers;

namespace ManicTime.Client.Licensing.Cloud.CloudCommunication
{
    /// <summary>A server signed in to through the cloud service.</summary>
    public class CloudCredentials : ServerCredentials
    {
    }
}

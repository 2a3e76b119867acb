using System.Net;
using System.Net.Http;

namespace Oblatix.ManicTime.Shared.Http.HttpRequestSending
{
    /// <summary>Builds the handler of a request to a server; the platform decides how it is sent.</summary>
    public interface IHttpMessageHandlerFactory
    {
        /// <summary>A null value means no credentials are set.</summary>
        HttpMessageHandler Create(ICredentials credentials);
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;

namespace Oblatix.ManicTime.Shared.Http
{
    /// <summary>A response whose status code is not a success.</summary>
    public class HttpStatusCodeException : Exception
    {
        public HttpStatusCodeException(HttpStatusCode statusCode, HttpResponseHeaders headers, string message = null)
            : base(message ?? $"The server answered {(int)statusCode} {statusCode}.")
        {
            StatusCode = statusCode;
            Headers = headers;
        }

        public HttpStatusCode StatusCode { get; }

        public HttpResponseHeaders Headers { get; }
    }

    public static class HttpResponseHeadersExtensions
    {
        /// <summary>The schemes of the WWW-Authenticate header ("Basic", "Bearer", ...).</summary>
        public static string[] GetAuthenticationTypes(this HttpResponseHeaders headers)
            => headers?.WwwAuthenticate.Select(h => h.Scheme).ToArray() ?? Array.Empty<string>();
    }
}

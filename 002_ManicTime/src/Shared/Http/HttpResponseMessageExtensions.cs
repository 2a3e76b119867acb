using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.Http
{
    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Throws for a status that is not a success: an ErrorCodeException (the HttpStatusCodeException inside) when the
        /// body names an error code ({"errorCode", "message"}), else the HttpStatusCodeException.
        /// </summary>
        public static async Task EnsureSuccessAsync(this HttpResponseMessage response, CancellationToken cancellationToken)
        {
            if (response.IsSuccessStatusCode)
                return;
            var statusCodeException = new HttpStatusCodeException(response.StatusCode, response.Headers);
            JObject body = null;
            try
            {
                // An empty or non-JSON body, or one that isn't an object, throws JsonException,
                // which is ignored so the plain status exception is thrown instead.
                body = JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            }
            catch (JsonException)
            {
            }
            // errorCode must be a JSON string; a number or null falls through to the status
            // exception. A missing message takes the status exception's.
            if (body?["errorCode"] is JValue { Type: JTokenType.String } errorCode)
                throw new ErrorCodeException((string)errorCode, (string)body["message"] ?? statusCodeException.Message, statusCodeException);
            throw statusCodeException;
        }

        public static async Task<T> ReadJsonAsync<T>(this HttpResponseMessage response, CancellationToken cancellationToken, JsonSerializerSettings settings = null)
        {
            await response.EnsureSuccessAsync(cancellationToken).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false), settings);
        }
    }
}

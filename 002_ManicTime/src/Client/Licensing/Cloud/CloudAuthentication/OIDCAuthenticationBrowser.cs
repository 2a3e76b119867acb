using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;

namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication
{
    /// <summary>
    /// Shows the sign-in pages through the navigate callback (the wizard's web view) and takes the answer at
    /// the redirect address.
    /// </summary>
    public class OIDCAuthenticationBrowser : IBrowser
    {
        private readonly Action<string> _navigate;
        private readonly CancellationToken _cancellationToken;
        private readonly string _loginHintEmail;
        private readonly string _responseHtml;

        /// <param name="responseHtml">The page shown once the answer is in; null for the default one.</param>
        public OIDCAuthenticationBrowser(Action<string> navigate, CancellationToken cancellationToken, string loginHintEmail, string responseHtml)
        {
            _navigate = navigate;
            _cancellationToken = cancellationToken;
            _loginHintEmail = loginHintEmail;
            _responseHtml = responseHtml;
        }

        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
            => throw new NotImplementedException(Issues.Server);
    }

    public static class OIDCAuthenticationHtmlResponseBuilder
    {
        public static string BuildDefaultHtmlTemplate(string title, string message)
            => $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head>"
               + $"<body><h1>{WebUtility.HtmlEncode(title)}</h1><p>{WebUtility.HtmlEncode(message)}</p></body></html>";
    }
}

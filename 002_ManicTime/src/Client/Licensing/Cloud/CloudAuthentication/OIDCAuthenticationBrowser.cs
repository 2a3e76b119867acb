using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;

namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication
{
    /// <summary>
    /// Shows the sign-in pages through the navigate callback (the wizard's web view) and takes the answer at
    /// the redirect address, where it listens (a loopback address).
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

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            // The wait ends on either token or after options.Timeout, whichever comes first.
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken, cancellationToken);
            cancellation.CancelAfter(options.Timeout);
            using var listener = new HttpListener();
            // HttpListener prefixes must end with '/'; trimming first leaves exactly one.
            listener.Prefixes.Add(options.EndUrl.TrimEnd('/') + "/");
            // Listening starts before navigating, so the redirect cannot arrive ahead of the
            // listener.
            listener.Start();
            // The hint is appended with '&', so StartUrl must already carry a query. Escaping
            // keeps characters such as '+' or '@' intact.
            _navigate(_loginHintEmail == null ? options.StartUrl : $"{options.StartUrl}&login_hint={Uri.EscapeDataString(_loginHintEmail)}");
            try
            {
                // GetContextAsync takes no token. WaitAsync lets cancellation end the wait, and
                // disposing the listener ends the accept.
                var context = await listener.GetContextAsync().WaitAsync(cancellation.Token).ConfigureAwait(false);
                var page = Encoding.UTF8.GetBytes(_responseHtml ?? OIDCAuthenticationHtmlResponseBuilder.BuildDefaultHtmlTemplate("Signed in", "You may close this page."));
                context.Response.ContentType = "text/html; charset=utf-8";
                await context.Response.OutputStream.WriteAsync(page, cancellation.Token).ConfigureAwait(false);
                context.Response.Close();
                // The full redirect address, query included, is what the OIDC client parses for
                // its result.
                return new BrowserResult { ResultType = BrowserResultType.Success, Response = context.Request.Url.ToString() };
            }
            catch (OperationCanceledException) when (!_cancellationToken.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
            {
                // Reached only when neither outer token was cancelled, so the cancellation came
                // from CancelAfter.
                return new BrowserResult { ResultType = BrowserResultType.Timeout, Error = "The sign-in took too long." };
            }
            catch (OperationCanceledException)
            {
                return new BrowserResult { ResultType = BrowserResultType.UserCancel, Error = "UserCancel" };
            }
        }
    }

    public static class OIDCAuthenticationHtmlResponseBuilder
    {
        public static string BuildDefaultHtmlTemplate(string title, string message)
            => $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head>"
               + $"<body><h1>{WebUtility.HtmlEncode(title)}</h1><p>{WebUtility.HtmlEncode(message)}</p></body></html>";
    }
}

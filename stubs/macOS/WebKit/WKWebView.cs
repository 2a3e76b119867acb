// Stand-in for WebKit of the macOS bindings: WKWebView fetches what it is asked to load (following redirects,
// keeping cookies, like a browser) and prints the page's text; it renders nothing.
using System.Net;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;

namespace WebKit
{
    public class WKWebView : NSView
    {
        private static readonly HttpClient Http = new();

        internal string Location { get; private set; }

        public WKUIDelegate UIDelegate { get; set; }

        public void LoadHtmlString(NSString htmlString, NSUrl baseUrl)
        {
            Location = baseUrl?.ToString() ?? "about:blank";
            WindowServer.Print($"[web] {PageText(htmlString?.ToString())}");
        }

        public void LoadRequest(NSUrlRequest request)
        {
            var url = request.Url.ToString();
            Location = url;
            WindowServer.Print($"[web] loading {url}");
            Task.Run(async () =>
            {
                try
                {
                    using var response = await Http.GetAsync(url);
                    Location = response.RequestMessage?.RequestUri?.ToString() ?? url;
                    WindowServer.Print($"[web] {Location} ({(int)response.StatusCode}): {PageText(await response.Content.ReadAsStringAsync())}");
                }
                catch (Exception e) when (e is HttpRequestException or TaskCanceledException or InvalidOperationException)
                {
                    WindowServer.Print($"[web] {url}: {e.Message}");
                }
            });
        }

        private static string PageText(string html)
        {
            var text = Regex.Replace(html ?? "", "<(script|style)[^>]*>.*?</\\1>|<[^>]*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            return Regex.Replace(WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
        }
    }

    public class WKUIDelegate : NSObject
    {
        public virtual WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures) => null;
    }

    public class WKWebViewConfiguration : NSObject
    {
    }

    public class WKWindowFeatures : NSObject
    {
    }

    public class WKFrameInfo : NSObject
    {
    }

    public class WKNavigationAction : NSObject
    {
        /// <summary>
        /// Request and TargetFrame are never set in this stub, so both are always null, unlike
        /// WebKit, where a navigation action always carries its request.
        /// </summary>
        public NSUrlRequest Request { get; }

        public WKFrameInfo TargetFrame { get; }
    }
}

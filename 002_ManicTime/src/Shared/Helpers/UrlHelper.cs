using System;
using System.Text.RegularExpressions;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class UrlHelper
    {
        private static readonly Regex WebAddress = new Regex(@"(https?://|www\.)[^\s""'<>]+", RegexOptions.IgnoreCase);

        /// <summary>The first web address (http, https or www.) in the text; null when there is none.</summary>
        public static Uri ExtractUrl(string text)
        {
            var match = WebAddress.Match(text ?? "");
            if (!match.Success)
                return null;
            var address = match.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + match.Value : match.Value;
            return Uri.TryCreate(address, UriKind.Absolute, out var url) ? url : null;
        }
    }
}

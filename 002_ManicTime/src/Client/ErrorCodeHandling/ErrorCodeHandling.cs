using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Licensing;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.PublicServer;
using Oblatix.ManicTime.Shared.SystemInformation;

namespace ManicTime.Client.ErrorCodeHandling
{
    public class ErrorCodeInfo
    {
        public ErrorCodeInfo(string errorCode)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    public class ExceptionInfo
    {
        private ExceptionInfo(ErrorCodeInfo errorCodeInfo)
        {
            ErrorCodeInfo = errorCodeInfo;
        }

        /// <summary>The code of the first error in the chain that carries one; null when none does.</summary>
        public ErrorCodeInfo ErrorCodeInfo { get; }

        public static ExceptionInfo Create(Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e is ErrorCodeException { ErrorCode: not null } coded)
                    return new ExceptionInfo(new ErrorCodeInfo(coded.ErrorCode));
            }
            return new ExceptionInfo(null);
        }
    }

    /// <summary>Which help to look for: the error code, and the client that met it.</summary>
    public class ErrorCodeFilter
    {
        private ErrorCodeFilter(string errorCode, Version applicationVersion, LicenseType? licenseType)
        {
            ErrorCode = errorCode;
            ApplicationVersion = applicationVersion;
            LicenseType = licenseType;
        }

        public string ErrorCode { get; }

        public Version ApplicationVersion { get; }

        public LicenseType? LicenseType { get; }

        public static ErrorCodeFilter CreateFromErrorCodeAndClientInfo(ErrorCodeInfo errorCodeInfo, SystemInfo systemInfo, LicenseType? licenseType)
            => new ErrorCodeFilter(errorCodeInfo.ErrorCode, systemInfo.ApplicationVersion, licenseType);
    }

    /// <summary>A help text for an error code, with an optional page that tells more.</summary>
    public class ErrorCodeResource
    {
        public ErrorCodeResource(string message, string helpUrl)
        {
            Message = message;
            HelpUrl = helpUrl;
        }

        public string Message { get; }

        /// <summary>Null when there is no help page.</summary>
        public string HelpUrl { get; }
    }

    /// <summary>The help resources of the error codes, as the public server serves them, kept once fetched.</summary>
    public class ErrorCodeResourceCache
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ConcurrentDictionary<string, ErrorCodeResource> _resources = new ConcurrentDictionary<string, ErrorCodeResource>();

        public ErrorCodeResourceCache(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>Null when there is no help for the error, or the service cannot tell (that is asked again next time).</summary>
        public ErrorCodeResource GetHelp(ErrorCodeFilter filter, string languageCode)
        {
            var url = $"{ServiceUrls.ErrorCodeService}/{Uri.EscapeDataString(filter.ErrorCode)}?language={languageCode}&version={filter.ApplicationVersion}&licenseType={filter.LicenseType}";
            if (_resources.TryGetValue(url, out var resource))
                return resource;
            try
            {
                // Asked off the calling (main) thread, at most five seconds.
                resource = Task.Run(async () =>
                {
                    using var client = _httpClientFactory.CreateClient();
                    client.Timeout = TimeSpan.FromSeconds(5);
                    using var response = await client.GetAsync(url).ConfigureAwait(false);
                    return response.StatusCode == HttpStatusCode.NotFound ? null : await response.ReadJsonAsync<ErrorCodeResource>(CancellationToken.None).ConfigureAwait(false);
                }).GetAwaiter().GetResult();
                return _resources[url] = resource;
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError($"The help for error {filter.ErrorCode} could not be fetched: {e.Message}");
                return null;
            }
        }
    }
}

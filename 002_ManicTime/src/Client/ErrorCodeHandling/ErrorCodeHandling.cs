using System;
using ManicTime.Client.Licensing;
using Oblatix.ManicTime.Shared;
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

    /// <summary>The help resources of the error codes, as the public server serves them.</summary>
    public class ErrorCodeResourceCache
    {
        /// <summary>Null when there is no help for the error.</summary>
        public ErrorCodeResource GetHelp(ErrorCodeFilter filter, string languageCode) => throw new NotImplementedException(Issues.Server);
    }
}

using System;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>An error that carries a code, for which a help resource may exist.</summary>
    public class ErrorCodeException : Exception
    {
        public ErrorCodeException(string errorCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }
}

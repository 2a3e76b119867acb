using System;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.Extensions.Logging
{
    /// <summary>Writes what is logged through ILogger&lt;T&gt; to the ApplicationLog.</summary>
    public sealed class ApplicationLogLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new ApplicationLogLogger(categoryName);

        public void Dispose()
        {
        }

        private sealed class ApplicationLogLogger : ILogger
        {
            private readonly string _category;

            public ApplicationLogLogger(string category)
            {
                _category = category;
            }

            /// <summary>
            /// Scopes are ignored; C# allows a using over the null this returns.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            /// <summary>
            /// Trace and Debug are dropped; Information and above get through.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                    return;
                var message = $"{_category}: {formatter(state, exception)}";
                // Exception.ToString adds the type, message and stack trace after the formatted
                // message.
                if (exception != null)
                    message += Environment.NewLine + exception;
                // Error and Critical are written as errors, Warning as a warning, everything else
                // that passed IsEnabled as info.
                if (logLevel >= LogLevel.Error)
                    ApplicationLog.WriteError(message);
                else if (logLevel == LogLevel.Warning)
                    ApplicationLog.WriteWarning(message);
                else
                    ApplicationLog.WriteInfo(message);
            }
        }
    }
}

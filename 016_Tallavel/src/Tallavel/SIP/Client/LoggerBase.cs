/*
 * Gives derived SIP client classes level-specific logging over a Ninject ILogger supplied at
 * construction. Each Log method first asks the logger whether its level is enabled, and only then
 * forwards the message, format parameters and any exception to the matching ILogger call. A null
 * logger is accepted, and every method then does nothing. The LogInformation overloads exist only
 * as alternate names for LogInfo.
 */
using System;
using Ninject.Extensions.Logging;

namespace Tallavel.SIP.Client
{
    public abstract class LoggerBase
    {
        /// <summary>
        /// The logger may be null. It is stored as-is and cannot be replaced afterwards, since
        /// Logger has only a getter.
        /// </summary>
        protected LoggerBase(ILogger logger)
        {
            Logger = logger;
        }

        protected ILogger Logger { get; }
        /// <summary>
        /// The parameters are passed unchanged as the format arguments for message. When the caller
        /// supplies none, an empty array is passed.
        /// </summary>
        protected void LogTrace(string message, params object[] parameters)
        {
            // Logger?.IsTraceEnabled yields a nullable bool, so comparing it with true treats a
            // null logger the same as a disabled level and skips the write. Every level below uses
            // the same guard.
            if (Logger?.IsTraceEnabled == true)
            {
                Logger?.Trace(message, parameters);
            }
        }

        /// <summary>
        /// Same guard as the message-only overload. The exception is handed to the logger alongside
        /// the format parameters.
        /// </summary>
        protected void LogTrace(Exception exception, string message, params object[] parameters)
        {
            if (Logger?.IsTraceEnabled == true)
            {
                Logger?.Trace(exception, message, parameters);
            }
        }

        protected void LogDebug(string message, params object[] parameters)
        {
            if (Logger?.IsDebugEnabled == true)
            {
                Logger?.Debug(message, parameters);
            }
        }

        protected void LogDebug(Exception exception, string message, params object[] parameters)
        {
            if (Logger?.IsDebugEnabled == true)
            {
                Logger?.Debug(exception, message, parameters);
            }
        }

        protected void LogInfo(string message, params object[] parameters)
        {
            if (Logger?.IsInfoEnabled == true)
            {
                Logger?.Info(message, parameters);
            }
        }

        protected void LogInfo(Exception exception, string message, params object[] parameters)
        {
            if (Logger?.IsInfoEnabled == true)
            {
                Logger?.Info(exception, message, parameters);
            }
        }

        /// <summary>
        /// Alias for LogInfo, so callers using either name log at the info level with the same
        /// enabled check.
        /// </summary>
        protected void LogInformation(string message, params object[] parameters)
        {
            LogInfo(message, parameters);
        }

        protected void LogInformation(Exception exception, string message, params object[] parameters)
        {
            LogInfo(exception, message, parameters);
        }

        protected void LogWarning(string message, params object[] parameters)
        {
            if (Logger?.IsWarnEnabled == true)
            {
                Logger?.Warn(message, parameters);
            }
        }

        protected void LogWarning(Exception exception, string message, params object[] parameters)
        {
            if (Logger?.IsWarnEnabled == true)
            {
                Logger?.Warn(exception, message, parameters);
            }
        }

        protected void LogError(string message, params object[] parameters)
        {
            if (Logger?.IsErrorEnabled == true)
            {
                Logger?.Error(message, parameters);
            }
        }

        protected void LogError(Exception exception, string message, params object[] parameters)
        {
            if (Logger?.IsErrorEnabled == true)
            {
                Logger?.Error(exception, message, parameters);
            }
        }

        /// <summary>
        /// Like every other level, this writes nothing when the logger is null or fatal output is
        /// turned off.
        /// </summary>
        protected void LogFatal(string message, params object[] parameters)
        {
            if (Logger?.IsFatalEnabled == true)
            {
                Logger?.Fatal(message, parameters);
            }
        }

        protected void LogFatal(Exception exception, string message, params object[] parameters)
        {
            if (Logger?.IsFatalEnabled == true)
            {
                Logger?.Fatal(exception, message, parameters);
            }
        }
    }
}

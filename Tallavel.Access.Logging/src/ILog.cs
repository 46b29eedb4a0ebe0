namespace Tallavel.Access.Logging
{
    using System;

    /// <summary>
    /// The logger of the older generation: a class logger with formatted messages per level.
    /// </summary>
    public interface ILog
    {
        void Trace(string message, params object[] args);
        void Debug(string message, params object[] args);
        void Info(string message, params object[] args);
        void Warn(string message, params object[] args);
        void Warn(Exception exception, string message, params object[] args);
        void Error(string message, params object[] args);
        void Error(Exception exception, string message, params object[] args);
        void WarnException(string message, Exception exception);
        void ErrorException(string message, Exception exception);
    }
}

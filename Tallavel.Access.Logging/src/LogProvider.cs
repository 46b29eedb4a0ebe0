/*
 * Wraps NLog loggers behind ILog. GetCurrentClassLogger names the logger after the calling class
 * and GetLogger after any given name. The private wrapper maps each ILog call to an NLog level and
 * formats the message only when that level is enabled.
 */
namespace Tallavel.Access.Logging
{
    using System;
    using System.Diagnostics;
    using NLog;

    /// <summary>
    /// Hands out the <see cref="ILog"/> of a class, written through NLog.
    /// </summary>
    public static class LogProvider
    {
        /// <summary>
        /// The logger named after the class whose code calls this method.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ILog GetCurrentClassLogger()
        {
            // NoInlining keeps this method as frame 0, so frame 1 is the caller. From
            // DecoderFactory's static field this gives
            // "Tallavel.Access.VideoPlugin.DecoderFactory".
            var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            // "Tallavel" is the name when the frame has no method or the method has no declaring
            // type.
            return GetLogger(type?.FullName ?? "Tallavel");
        }

        public static ILog GetLogger(string name) => new NLogLog(LogManager.GetLogger(name));

        private sealed class NLogLog : ILog
        {
            private readonly Logger logger;

            public NLogLog(Logger logger) => this.logger = logger;

            public void Trace(string message, params object[] args) => Write(LogLevel.Trace, null, message, args);
            public void Debug(string message, params object[] args) => Write(LogLevel.Debug, null, message, args);
            public void Info(string message, params object[] args) => Write(LogLevel.Info, null, message, args);
            public void Warn(string message, params object[] args) => Write(LogLevel.Warn, null, message, args);
            public void Warn(Exception exception, string message, params object[] args) => Write(LogLevel.Warn, exception, message, args);
            public void Error(string message, params object[] args) => Write(LogLevel.Error, null, message, args);
            public void Error(Exception exception, string message, params object[] args) => Write(LogLevel.Error, exception, message, args);
            public void WarnException(string message, Exception exception) => Write(LogLevel.Warn, exception, message, null);
            public void ErrorException(string message, Exception exception) => Write(LogLevel.Error, exception, message, null);

            private void Write(LogLevel level, Exception exception, string message, object[] args)
            {
                // Disabled levels return before string.Format runs, so filtered calls cost no
                // formatting.
                if (!logger.IsEnabled(level))
                {
                    return;
                }

                // Without args the message is used as it stands, braces included. With args,
                // Debug("{0} decoders released.", 3) gives "3 decoders released.", and a
                // placeholder beyond the args throws a FormatException.
                var text = args == null || args.Length == 0 ? message : string.Format(message, args);
                logger.Log(level, exception, text);
            }
        }
    }
}

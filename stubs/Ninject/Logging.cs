// Stand-in for Ninject.Extensions.Logging and its NLog4 binding (not served by NuGet), written for this project
// from its callers: an ILogger injected per class, backed by NLog.
namespace Ninject.Extensions.Logging
{
    using System;

    public interface ILogger
    {
        bool IsTraceEnabled { get; }

        bool IsDebugEnabled { get; }

        bool IsInfoEnabled { get; }

        bool IsWarnEnabled { get; }

        bool IsErrorEnabled { get; }

        bool IsFatalEnabled { get; }

        void Trace(string message);

        void Trace(string format, params object[] args);

        void Trace(Exception exception, string format, params object[] args);

        void Debug(string message);

        void Debug(string format, params object[] args);

        void Debug(Exception exception, string format, params object[] args);

        void Info(string message);

        void Info(string format, params object[] args);

        void Info(Exception exception, string format, params object[] args);

        void Warn(string message);

        void Warn(string format, params object[] args);

        void Warn(Exception exception, string format, params object[] args);

        void Error(string message);

        void Error(string format, params object[] args);

        void Error(Exception exception, string format, params object[] args);

        void Fatal(string message);

        void Fatal(string format, params object[] args);

        void Fatal(Exception exception, string format, params object[] args);
    }

    public interface ILoggerFactory
    {
        ILogger GetLogger(Type type);

        /// <summary>A logger named after the class of the calling method.</summary>
        ILogger GetCurrentClassLogger();
    }
}

namespace Ninject.Extensions.Logging.NLog4
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Ninject.Modules;

    /// <summary>Binds ILoggerFactory and ILogger; an injected ILogger is named after the class it is injected into.</summary>
    public class NLogModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ILoggerFactory>().To<NLogLoggerFactory>().InSingletonScope();
            Bind<ILogger>().ToMethod(ctx => ctx.Kernel.Get<ILoggerFactory>().GetLogger(ctx.InjectedInto ?? ctx.Service));
        }
    }

    internal sealed class NLogLoggerFactory : ILoggerFactory
    {
        public ILogger GetLogger(Type type) => new NLogLogger(NLog.LogManager.GetLogger(type.FullName));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILogger GetCurrentClassLogger() => GetLogger(new StackFrame(1, false).GetMethod()?.DeclaringType ?? typeof(object));
    }

    internal sealed class NLogLogger : ILogger
    {
        private readonly NLog.Logger logger_;

        public NLogLogger(NLog.Logger logger) { logger_ = logger; }

        public bool IsTraceEnabled => logger_.IsTraceEnabled;

        public bool IsDebugEnabled => logger_.IsDebugEnabled;

        public bool IsInfoEnabled => logger_.IsInfoEnabled;

        public bool IsWarnEnabled => logger_.IsWarnEnabled;

        public bool IsErrorEnabled => logger_.IsErrorEnabled;

        public bool IsFatalEnabled => logger_.IsFatalEnabled;

        public void Trace(string message) => logger_.Trace(message);

        public void Trace(string format, params object[] args) => logger_.Trace(format, args);

        public void Trace(Exception exception, string format, params object[] args) => logger_.Trace(exception, format, args);

        public void Debug(string message) => logger_.Debug(message);

        public void Debug(string format, params object[] args) => logger_.Debug(format, args);

        public void Debug(Exception exception, string format, params object[] args) => logger_.Debug(exception, format, args);

        public void Info(string message) => logger_.Info(message);

        public void Info(string format, params object[] args) => logger_.Info(format, args);

        public void Info(Exception exception, string format, params object[] args) => logger_.Info(exception, format, args);

        public void Warn(string message) => logger_.Warn(message);

        public void Warn(string format, params object[] args) => logger_.Warn(format, args);

        public void Warn(Exception exception, string format, params object[] args) => logger_.Warn(exception, format, args);

        public void Error(string message) => logger_.Error(message);

        public void Error(string format, params object[] args) => logger_.Error(format, args);

        public void Error(Exception exception, string format, params object[] args) => logger_.Error(exception, format, args);

        public void Fatal(string message) => logger_.Fatal(message);

        public void Fatal(string format, params object[] args) => logger_.Fatal(format, args);

        public void Fatal(Exception exception, string format, params object[] args) => logger_.Fatal(exception, format, args);
    }
}

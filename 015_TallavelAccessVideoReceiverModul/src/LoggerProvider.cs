using Ninject;

namespace Tallavel.Access.VideoReceiverModule
{
    /// <summary>
    /// The kernel the display controls take their logger from, because WPF creates them without
    /// injection. VideoReceiverNinjectModule sets it when it is loaded.
    /// </summary>
    public static class LoggerProvider
    {
        public static IKernel Kernel { get; internal set; }
    }
}

namespace Tallavel.Access.Utilities.SingleInstance
{
    using System;

    /// <summary>
    /// Tells the running instance that another one was started, with that one's command line.
    /// </summary>
    public class InstanceCallbackEventArgs : EventArgs
    {
        public InstanceCallbackEventArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            CommandLineArgs = commandLineArgs;
        }

        public bool IsFirstInstance { get; }

        public string[] CommandLineArgs { get; }
    }
}

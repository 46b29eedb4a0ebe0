namespace Tallavel.Access.Utilities.SingleInstance
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Keeps a program to one instance per user: the first instance holds a named mutex and listens on a named pipe;
    /// a later one hands its command line to the first through the pipe and is told to end.
    /// </summary>
    public static class ApplicationInstanceManager
    {
        private static Mutex mutex_;

        /// <summary>
        /// True when this is the first instance of the program; else the running instance's callback gets this
        /// command line, and false comes back.
        /// </summary>
        public static bool CreateSingleInstance(EventHandler<InstanceCallbackEventArgs> callback)
        {
            var name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
            return CreateSingleInstance(name, callback, Environment.GetCommandLineArgs().Skip(1).ToArray());
        }

        public static bool CreateSingleInstance(string name, EventHandler<InstanceCallbackEventArgs> callback, string[] args)
        {
            var mutex = new Mutex(true, name + "-" + Environment.UserName, out var createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                NotifyFirstInstance(name, args);
                return false;
            }

            mutex_ = mutex;
            Task.Run(() => Listen(name, callback));
            return true;
        }

        private static void NotifyFirstInstance(string name, string[] args)
        {
            using (var client = new NamedPipeClientStream(".", PipeName(name), PipeDirection.Out))
            {
                client.Connect(3000);
                using (var writer = new StreamWriter(client))
                {
                    writer.Write(string.Join("\n", args));
                }
            }
        }

        private static async Task Listen(string name, EventHandler<InstanceCallbackEventArgs> callback)
        {
            while (true)
            {
                using (var server = new NamedPipeServerStream(PipeName(name), PipeDirection.In, 1))
                {
                    await server.WaitForConnectionAsync().ConfigureAwait(false);
                    using (var reader = new StreamReader(server))
                    {
                        var text = await reader.ReadToEndAsync().ConfigureAwait(false);
                        var args = text.Length == 0 ? new string[0] : text.Split('\n');
                        callback?.Invoke(null, new InstanceCallbackEventArgs(false, args));
                    }
                }
            }
        }

        private static string PipeName(string name) => name + "-" + Environment.UserName + "-instance";
    }
}

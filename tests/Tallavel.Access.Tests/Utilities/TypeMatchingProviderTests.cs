/*
 * Compares two Ninject factory bindings. IServiceFactory uses
 * TypeMatchingArgumentInheritanceInstanceProvider: its Connection argument is matched by type
 * rather than by name, and it is also handed to dependencies the kernel builds for the created
 * object. IGreetingFactory uses the default provider, which matches arguments by parameter name.
 * The small classes here exist only as targets for these two bindings.
 */
namespace Tallavel.Access.Tests.Utilities
{
    using Ninject;
    using Ninject.Extensions.Factory;
    using Ninject.Extensions.Logging;
    using Ninject.Extensions.Logging.NLog4;
    using Ninject.Modules;

    using Xunit;

    internal class Connection
    {
    }

    /// <summary>
    /// The kernel builds Channel while constructing Service. Its Connection can only come from the
    /// argument inherited from the factory call.
    /// </summary>
    internal class Channel
    {
        public Channel(Connection connection) => Connection = connection;

        public Connection Connection { get; }
    }

    internal class Service
    {
        /// <summary>
        /// ILogger comes from NLogModule. The parameter is named current, unlike the factory's
        /// connection, so only type matching can fill it.
        /// </summary>
        public Service(ILogger logger, Connection current, Channel channel) => (Current, Channel) = (current, channel);

        public Connection Current { get; }

        public Channel Channel { get; }
    }

    internal class Greeting
    {
        public Greeting(string name, string text) => (Name, Text) = (name, text);

        public string Name { get; }

        public string Text { get; }
    }

    internal interface IServiceFactory
    {
        Service CreateService(Connection connection);
    }

    internal interface IGreetingFactory
    {
        /// <summary>
        /// The argument order is the reverse of Greeting's constructor, so only matching by name
        /// yields the right fields.
        /// </summary>
        Greeting CreateGreeting(string text, string name);
    }

    internal class FactoryTestModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IServiceFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
            Bind<IGreetingFactory>().ToFactory();
        }
    }

    public class TypeMatchingProviderTests
    {
        /// <summary>
        /// Extension loading is off, so only the logging, Func and test modules are bound.
        /// </summary>
        private static IKernel CreateKernel() =>
            new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule(), new FuncModule(), new FactoryTestModule());

        [Fact]
        public void TypeMatchingFactoryArgumentReachesCreatedObjectAndItsDependencies()
        {
            var connection = new Connection();

            var service = CreateKernel().Get<IServiceFactory>().CreateService(connection);

            // Matched by type although the parameter has another name, and inherited by the Channel built for it.
            Assert.Same(connection, service.Current);
            Assert.Same(connection, service.Channel.Connection);
        }

        [Fact]
        public void StandardFactoryMatchesArgumentsByName()
        {
            var greeting = CreateKernel().Get<IGreetingFactory>().CreateGreeting("hello", "Ann");

            Assert.Equal("Ann", greeting.Name);
            Assert.Equal("hello", greeting.Text);
        }
    }
}

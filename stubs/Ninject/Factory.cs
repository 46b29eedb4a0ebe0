// Stand-in for Ninject.Extensions.Factory (not served by NuGet), written for this project from its callers:
// ToFactory() implements a factory interface; each of its methods gets its return type from the kernel.
namespace Ninject.Extensions.Factory
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Ninject.Modules;
    using Ninject.Parameters;
    using Ninject.Syntax;

    /// <summary>Loaded by the programs for the factory bindings; here ToFactory works without it, so it binds nothing.</summary>
    public class FuncModule : NinjectModule
    {
        public override void Load()
        {
        }
    }

    public interface IInstanceProvider
    {
        /// <summary>The object a call of the factory method returns.</summary>
        object GetInstance(IKernel kernel, MethodInfo methodInfo, object[] arguments);
    }

    /// <summary>Resolves the method's return type, the call's arguments passed as constructor arguments by parameter name.</summary>
    public class StandardInstanceProvider : IInstanceProvider
    {
        public virtual object GetInstance(IKernel kernel, MethodInfo methodInfo, object[] arguments) =>
            kernel.Get(GetType(methodInfo, arguments), GetConstructorArguments(methodInfo, arguments));

        protected virtual Type GetType(MethodInfo methodInfo, object[] arguments) => methodInfo.ReturnType;

        protected virtual IParameter[] GetConstructorArguments(MethodInfo methodInfo, object[] arguments) =>
            methodInfo.GetParameters().Select((p, i) => (IParameter)new ConstructorArgument(p.Name, arguments[i])).ToArray();
    }

    public static class FactoryBindingExtensions
    {
        public static IBindingInSyntax<TFactory> ToFactory<TFactory>(this IBindingToSyntax<TFactory> syntax) where TFactory : class =>
            syntax.ToFactory(() => new StandardInstanceProvider());

        /// <summary>Each factory built by the binding gets its own instance provider.</summary>
        public static IBindingInSyntax<TFactory> ToFactory<TFactory>(this IBindingToSyntax<TFactory> syntax,
            Func<IInstanceProvider> instanceProvider) where TFactory : class =>
            syntax.ToMethod(ctx => (TFactory)FactoryProxy.Create(typeof(TFactory), ctx.Kernel, instanceProvider()));
    }

    /// <summary>
    /// The factory implementation. DispatchProxy emits the class in a dynamic assembly that it marks to ignore
    /// access checks into the interface's assembly, so internal factory interfaces work as well.
    /// </summary>
    internal class FactoryProxy : DispatchProxy
    {
        private IKernel kernel_;
        private IInstanceProvider instanceProvider_;

        internal static object Create(Type factoryType, IKernel kernel, IInstanceProvider instanceProvider)
        {
            var proxy = (FactoryProxy)DispatchProxy.Create(factoryType, typeof(FactoryProxy));
            proxy.kernel_ = kernel;
            proxy.instanceProvider_ = instanceProvider;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            instanceProvider_.GetInstance(kernel_, targetMethod, args ?? Array.Empty<object>());
    }
}

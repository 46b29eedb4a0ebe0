// Stand-in for the Ninject container (not served by NuGet), written for this project from its callers:
// modules, whose Load() adds bindings to the kernel they are loaded into.
namespace Ninject.Modules
{
    using Ninject.Syntax;

    public interface INinjectModule
    {
        /// <summary>The short class name; IKernel.HasModule also accepts the full name.</summary>
        string Name { get; }

        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        /// <summary>The kernel the module is loaded into; null before.</summary>
        public IKernel Kernel { get; private set; }

        public virtual string Name => GetType().Name;

        protected IKernel KernelInstance => Kernel;

        public abstract void Load();

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        protected IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();
    }
}

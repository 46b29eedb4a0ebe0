// Stand-in for the Ninject container (not served by NuGet), written for this project from its callers:
// the fluent binding syntax Bind<T>().To/ToSelf/ToConstant/ToMethod().InSingletonScope().OnActivation/OnDeactivation.
namespace Ninject.Syntax
{
    using System;
    using Ninject.Activation;

    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<T> To<TImplementation>() where TImplementation : T;

        IBindingInSyntax<T> ToSelf();

        /// <summary>Always this value; a constant is held like a singleton.</summary>
        IBindingInSyntax<T> ToConstant<TImplementation>(TImplementation value) where TImplementation : T;

        IBindingInSyntax<T> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T;
    }

    public interface IBindingInSyntax<T> : IBindingOnSyntax<T>
    {
        /// <summary>One instance per binding; without it every request builds a new one.</summary>
        IBindingOnSyntax<T> InSingletonScope();
    }

    public interface IBindingOnSyntax<T>
    {
        IBindingOnSyntax<T> OnActivation(Action<T> action);

        IBindingOnSyntax<T> OnDeactivation(Action<T> action);
    }

    internal sealed class BindingBuilder<T> : IBindingToSyntax<T>, IBindingInSyntax<T>
    {
        private readonly StandardKernel kernel_;
        private readonly Binding binding_;

        public BindingBuilder(StandardKernel kernel, Binding binding)
        {
            kernel_ = kernel;
            binding_ = binding;
        }

        public IBindingInSyntax<T> To<TImplementation>() where TImplementation : T
        {
            binding_.Create = ctx => kernel_.Construct(typeof(TImplementation), ctx);
            return this;
        }

        public IBindingInSyntax<T> ToSelf() => To<T>();

        public IBindingInSyntax<T> ToConstant<TImplementation>(TImplementation value) where TImplementation : T
        {
            binding_.Create = ctx => value;
            binding_.Singleton = true;
            return this;
        }

        public IBindingInSyntax<T> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T
        {
            binding_.Create = ctx => method(ctx);
            return this;
        }

        public IBindingOnSyntax<T> InSingletonScope()
        {
            binding_.Singleton = true;
            return this;
        }

        public IBindingOnSyntax<T> OnActivation(Action<T> action)
        {
            binding_.OnActivation.Add(instance => action((T)instance));
            return this;
        }

        public IBindingOnSyntax<T> OnDeactivation(Action<T> action)
        {
            binding_.OnDeactivation.Add(instance => action((T)instance));
            return this;
        }
    }
}

// Stand-in for the Ninject container (not served by NuGet), written for this project from its callers:
// settings, the kernel with bindings, singletons, constructor injection, release and module loading.
namespace Ninject
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using Ninject.Activation;
    using Ninject.Extensions.Logging.NLog4;
    using Ninject.Modules;
    using Ninject.Parameters;
    using Ninject.Syntax;

    public class NinjectSettings
    {
        /// <summary>Loads the public modules of the program folder's assemblies matching <see cref="ExtensionSearchPatterns"/>.</summary>
        public bool LoadExtensions { get; set; } = true;

        /// <summary>Kept for the callers; this container always injects through reflection.</summary>
        public bool UseReflectionBasedInjection { get; set; }

        public string[] ExtensionSearchPatterns { get; set; } = { "Ninject.Extensions.*.dll" };
    }

    public interface IKernel
    {
        IBindingToSyntax<T> Bind<T>();

        T Get<T>(params IParameter[] parameters);

        object Get(Type service, params IParameter[] parameters);

        /// <summary>Runs the OnDeactivation actions of an instance the kernel activated; a released singleton is built anew on the next request.</summary>
        bool Release(object instance);

        void Load<TModule>() where TModule : INinjectModule, new();

        void Load(INinjectModule module);

        /// <summary>True when a module of that short or full class name is loaded.</summary>
        bool HasModule(string name);
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    /// <summary>Informational here: no binding is named, so the parameter gets the binding of its type.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NamedAttribute : Attribute
    {
        public NamedAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    public class StandardKernel : IKernel
    {
        // The logging extension is compiled into this assembly; a search pattern matching its file name loads its module.
        private const string NLogExtensionFileName = "Ninject.Extensions.Logging.NLog4.dll";

        private readonly Dictionary<Type, Binding> bindings_ = new Dictionary<Type, Binding>();
        private readonly List<INinjectModule> modules_ = new List<INinjectModule>();
        private readonly ConditionalWeakTable<object, Binding> activated_ = new ConditionalWeakTable<object, Binding>();

        public StandardKernel(NinjectSettings settings, params INinjectModule[] modules)
        {
            if (settings.LoadExtensions)
                LoadExtensions(settings.ExtensionSearchPatterns ?? Array.Empty<string>());
            foreach (var module in modules)
                Load(module);
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding();
            binding.Create = ctx => Construct(typeof(T), ctx);
            // Ninject keeps every binding of a type and throws ActivationException when a request
            // matches more than one of them; this dictionary instead drops the earlier binding.
            lock (bindings_)
                bindings_[typeof(T)] = binding; // the latest binding of a type wins
            return new BindingBuilder<T>(this, binding);
        }

        public T Get<T>(params IParameter[] parameters) => (T)Get(typeof(T), parameters);

        public object Get(Type service, params IParameter[] parameters) =>
            Resolve(new Context(this, service, null, parameters ?? Array.Empty<IParameter>(), null));

        public bool Release(object instance)
        {
            if (instance == null || !activated_.TryGetValue(instance, out var binding))
                return false;
            activated_.Remove(instance);
            lock (binding)
            {
                if (ReferenceEquals(binding.Instance, instance))
                    (binding.Instance, binding.HasInstance) = (null, false);
            }
            foreach (var action in binding.OnDeactivation)
                action(instance);
            return true;
        }

        public void Load<TModule>() where TModule : INinjectModule, new() => Load(new TModule());

        public void Load(INinjectModule module)
        {
            // Ninject compares modules by Name and throws NotSupportedException when one of that
            // Name is already loaded. Here a second module of the same class is skipped without
            // error, and two classes that share a Name both load.
            lock (modules_)
            {
                // A module class is loaded once; loading it again does nothing.
                if (modules_.Any(m => m.GetType() == module.GetType()))
                    return;
                modules_.Add(module);
            }
            module.OnLoad(this);
        }

        public bool HasModule(string name)
        {
            lock (modules_)
                return modules_.Any(m => m.Name == name || m.GetType().FullName == name);
        }

        private void LoadExtensions(IEnumerable<string> patterns)
        {
            var regexes = patterns.Select(p => new Regex(
                "^" + Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase)).ToList();
            bool Matches(string fileName) => regexes.Any(r => r.IsMatch(fileName));

            if (Matches(NLogExtensionFileName))
                Load(new NLogModule());
            var files = Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Where(f => Matches(Path.GetFileName(f)));
            foreach (var file in files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (BadImageFormatException)
                {
                    continue; // a native DLL
                }
                foreach (var type in types.Where(t => t.IsPublic && !t.IsAbstract
                    && typeof(INinjectModule).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
                    Load((INinjectModule)Activator.CreateInstance(type));
            }
        }

        private Binding FindBinding(Type service)
        {
            lock (bindings_)
                return bindings_.TryGetValue(service, out var binding) ? binding : null;
        }

        // Unbound concrete classes are bound to themselves on request, as in Ninject.
        private static bool IsSelfBindable(Type type) =>
            type.IsClass && !type.IsAbstract && type != typeof(string) && !type.ContainsGenericParameters
            && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;

        private bool CanResolve(Type type) => type == typeof(IKernel) || FindBinding(type) != null || IsSelfBindable(type);

        private object Resolve(Context ctx)
        {
            if (ctx.Service == typeof(IKernel))
                return this;
            var binding = FindBinding(ctx.Service);
            if (binding == null)
            {
                if (!IsSelfBindable(ctx.Service))
                    throw new ActivationException($"Error activating {ctx.Service.FullName}: no binding is registered for it"
                        + (ctx.InjectedInto == null ? "." : $" (a constructor parameter of {ctx.InjectedInto.FullName})."));
                return Construct(ctx.Service, ctx);
            }
            if (!binding.Singleton)
                return Activate(binding, ctx);
            lock (binding)
            {
                if (!binding.HasInstance)
                    (binding.Instance, binding.HasInstance) = (Activate(binding, ctx), true);
                return binding.Instance;
            }
        }

        private object Activate(Binding binding, Context ctx)
        {
            var instance = binding.Create(ctx);
            foreach (var action in binding.OnActivation)
                action(instance);
            // Transient instances are recorded too, so Release runs their OnDeactivation actions
            // and returns true. Ninject's cache remembers only instances that have a scope, so
            // there Release of a transient instance returns false.
            if (instance != null && !instance.GetType().IsValueType)
                activated_.AddOrUpdate(instance, binding);
            return instance;
        }

        /// <summary>
        /// Calls the public constructor with the most parameters that can all be supplied: by a matching
        /// parameter of the request, by the kernel, or by their default value.
        /// </summary>
        internal object Construct(Type type, Context ctx)
        {
            for (var parent = ctx.Parent; parent != null; parent = parent.Parent)
                if (parent.Implementation == type)
                    throw new ActivationException($"Error activating {type.FullName}: cyclical dependency.");
            ctx.Implementation = type;

            IParameter Argument(ParameterInfo p) => ctx.Parameters.FirstOrDefault(a => a.AppliesTo(p));
            // Among constructors of equal length, the one matching more request parameters wins,
            // and after that the first in reflection order. Ninject instead throws
            // ActivationException when several constructors get the same score.
            var candidate = type.GetConstructors()
                .Select(c => (Ctor: c, Parameters: c.GetParameters()))
                .Where(c => c.Parameters.All(p => Argument(p) != null || CanResolve(p.ParameterType) || p.HasDefaultValue))
                .OrderByDescending(c => c.Parameters.Length)
                .ThenByDescending(c => c.Parameters.Count(p => Argument(p) != null))
                .FirstOrDefault();
            if (candidate.Ctor == null)
                throw new ActivationException($"Error activating {type.FullName}: no public constructor whose parameters can all be supplied"
                    + (ctx.InjectedInto == null ? "." : $" (needed by {ctx.InjectedInto.FullName})."));

            var inherited = ctx.Parameters.Where(p => p.ShouldInherit).ToArray();
            var values = candidate.Parameters.Select(p =>
                Argument(p) is IParameter argument ? argument.Value
                : CanResolve(p.ParameterType) ? Resolve(new Context(this, p.ParameterType, type, inherited, ctx))
                : p.DefaultValue).ToArray();
            return candidate.Ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, values, null);
        }
    }

    internal sealed class Binding
    {
        public Func<Context, object> Create;
        public bool Singleton;
        public bool HasInstance;
        public object Instance;
        public readonly List<Action<object>> OnActivation = new List<Action<object>>();
        public readonly List<Action<object>> OnDeactivation = new List<Action<object>>();
    }

    internal sealed class Context : IContext
    {
        public Context(IKernel kernel, Type service, Type injectedInto, IReadOnlyList<IParameter> parameters, Context parent)
        {
            (Kernel, Service, InjectedInto, Parameters, Parent) = (kernel, service, injectedInto, parameters, parent);
        }

        public IKernel Kernel { get; }

        public Type Service { get; }

        public Type InjectedInto { get; }

        public IReadOnlyList<IParameter> Parameters { get; }

        public Context Parent { get; }

        /// <summary>The class being constructed for this request, if any.</summary>
        public Type Implementation { get; set; }
    }
}

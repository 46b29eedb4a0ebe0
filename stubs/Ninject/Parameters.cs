// Stand-in for the Ninject container (not served by NuGet), written for this project from its callers:
// the context of a request and the arguments a request hands to the constructor it calls.
namespace Ninject.Activation
{
    using System;
    using System.Collections.Generic;
    using Ninject.Parameters;

    public interface IContext
    {
        IKernel Kernel { get; }

        /// <summary>The type requested.</summary>
        Type Service { get; }

        /// <summary>The class whose constructor receives the instance; null for a request made on the kernel.</summary>
        Type InjectedInto { get; }

        IReadOnlyList<IParameter> Parameters { get; }
    }
}

namespace Ninject.Parameters
{
    using System;
    using System.Reflection;

    public interface IParameter
    {
        string Name { get; }

        object Value { get; }

        /// <summary>True when the parameter is also handed to the objects built for the created object's constructor.</summary>
        bool ShouldInherit { get; }

        bool AppliesTo(ParameterInfo target);
    }

    /// <summary>Supplies the constructor parameter of that name.</summary>
    public class ConstructorArgument : IParameter
    {
        public ConstructorArgument(string name, object value, bool shouldInherit = false)
        {
            Name = name;
            Value = value;
            ShouldInherit = shouldInherit;
        }

        public string Name { get; }

        public object Value { get; }

        public bool ShouldInherit { get; }

        public bool AppliesTo(ParameterInfo target) => target.Name == Name;
    }

    /// <summary>Supplies a constructor parameter whose type accepts <see cref="Type"/>, whatever its name.</summary>
    public class TypeMatchingConstructorArgument : IParameter
    {
        public TypeMatchingConstructorArgument(Type type, object value, bool shouldInherit = false)
        {
            Type = type;
            Value = value;
            ShouldInherit = shouldInherit;
        }

        public Type Type { get; }

        public string Name => Type.Name;

        public object Value { get; }

        public bool ShouldInherit { get; }

        public bool AppliesTo(ParameterInfo target) => target.ParameterType.IsAssignableFrom(Type);
    }
}

namespace Tallavel.Access
{
    using System.Linq;
    using System.Reflection;

    using Ninject.Extensions.Factory;
    using Ninject.Parameters;

    /// <summary>
    /// Instance provider for Ninject factories. Each argument of a factory method is matched to a
    /// constructor parameter by its type, not by its name, and is inherited: the objects the kernel
    /// builds for the created object's constructor receive it as well, so for example every service
    /// built under one factory call shares the ClientInfo and connection it was given. All other
    /// constructor parameters come from the kernel.
    /// </summary>
    public class TypeMatchingArgumentInheritanceInstanceProvider : StandardInstanceProvider
    {
        protected override IParameter[] GetConstructorArguments(MethodInfo methodInfo, object[] arguments)
        {
            return methodInfo.GetParameters()
                .Select((parameter, index) => (IParameter)new TypeMatchingConstructorArgument(parameter.ParameterType, arguments[index], true))
                .ToArray();
        }
    }
}

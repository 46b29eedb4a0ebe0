/*
 * Static access point to the Ninject kernel that CommonsCoreModule assigns, resolving types with
 * or without extra parameters.
 */
using Ninject;
using Ninject.Parameters;

namespace Tallavel.Access.Commons
{
    internal sealed class KernelProvider
    {
        public static IKernel Kernel { get; internal set; }

        public static T Get<T>()
        {
            return Kernel.Get<T>();
        }

        public static T Get<T>(params IParameter[] parameters)
        {
            return Kernel.Get<T>(parameters);
        }
    }
}

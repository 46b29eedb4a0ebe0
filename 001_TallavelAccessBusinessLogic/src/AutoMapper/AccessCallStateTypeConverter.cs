using System.Linq;
using AutoMapper;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.DataPlugin.Entities.Video;

namespace Tallavel.Access.BusinessLogic.AutoMapper
{
    /// <summary>
    /// Converts form <see cref="CallFieldStatus"/> to <see cref="AccessCallState"/>.
    /// </summary>
    /// <seealso cref="ITypeConverter{TSource,TDestination}" />
    public class AccessCallStateTypeConverter : ITypeConverter<CallFieldStatus, AccessCallState>
    {
        /// <summary>
        /// Performs conversion from source to destination type
        /// </summary>
        /// <param name="source">Source object</param>
        /// <param name="destination"></param>
        /// <param name="context">Resolution context</param>
        /// <returns></returns>
        public AccessCallState Convert(CallFieldStatus source, AccessCallState destination, ResolutionContext context)
        {
            // Any status not listed, including values added to CallFieldStatus later, maps to
            // None.
            switch (source)
            {
                case CallFieldStatus.Calling:
                    return AccessCallState.Ring;
                case CallFieldStatus.Called:
                    return AccessCallState.Ringing;
                case CallFieldStatus.Online:
                    return AccessCallState.Online;
                case CallFieldStatus.OnHold:
                    return AccessCallState.Hold;
                default:
                    return AccessCallState.None;
            }
        }
    }
}

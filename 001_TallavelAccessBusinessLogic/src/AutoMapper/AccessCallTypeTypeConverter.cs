using System.Linq;
using AutoMapper;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.SipPlugin.Entities.PhoneService;

namespace Tallavel.Access.BusinessLogic.AutoMapper
{
    /// <summary>
    /// Translates from <see cref="ServerContactType"/> to <see cref="AccessCallType"/>.
    /// </summary>
    /// <seealso cref="ITypeConverter{TSource,TDestination}" />
    public class AccessCallTypeTypeConverter : ITypeConverter<ServerContactType, AccessCallType>
    {
        /// <summary>
        /// Performs conversion from source to destination type
        /// </summary>
        /// <param name="source">Source object</param>
        /// <param name="destination"></param>
        /// <param name="context">Resolution context</param>
        /// <returns></returns>
        public AccessCallType Convert(ServerContactType source, AccessCallType destination, ResolutionContext context)
        {
            // Any contact type not listed, including values added to ServerContactType later, maps
            // to None.
            switch (source)
            {
                case ServerContactType.Missed:
                    return AccessCallType.Missed;
                case ServerContactType.Done:
                    return AccessCallType.Done;
                case ServerContactType.Failed:
                    return AccessCallType.Failed;
                default:
                    return AccessCallType.None;
            }
        }
    }
}

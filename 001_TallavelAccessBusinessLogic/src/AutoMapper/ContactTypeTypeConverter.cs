/*
 * Converts a server contact type to the business-logic ContactType for AutoMapper, mapping five
 * named values one to one and every other value to Intern.
 */
using AutoMapper;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.DataPlugin.Entities.Record;

namespace Tallavel.Access.BusinessLogic.AutoMapper
{
    public class ContactTypeTypeConverter : ITypeConverter<ServerContactType, ContactType>
    {
        /// <summary>
        /// The result depends only on source; the existing destination value and the resolution
        /// context are ignored.
        /// </summary>
        public ContactType Convert(ServerContactType source, ContactType destination, ResolutionContext context)
        {
            switch (source)
            {
                case ServerContactType.Door:
                    return ContactType.Door;
                case ServerContactType.Extern:
                    return ContactType.Extern;
                case ServerContactType.Concierge:
                    return ContactType.Concierge;
                case ServerContactType.Client:
                    return ContactType.Client;
                case ServerContactType.Group:
                    return ContactType.Group;
                // Any unmatched value, even an integer cast that names no enum member, yields
                // Intern instead of throwing.
                default:
                    return ContactType.Intern;
            }
        }
    }
}

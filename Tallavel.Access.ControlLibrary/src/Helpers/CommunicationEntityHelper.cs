using System;
using System.Collections.Generic;
using Tallavel.Access.ControlLibrary.Controls;

namespace Tallavel.Access.ControlLibrary.Helpers
{
    /// <summary>
    /// Reads what the list converters need from a communication partner of any view model type: its kind, taken
    /// from its <c>EntityType</c> property by value name, and its <c>CallNumber</c>.
    /// </summary>
    public static class CommunicationEntityHelper
    {
        // Value names of the entity types of the view models and the icon kind each one is shown with.
        private static readonly Dictionary<string, CommunicationEntityType> EntityKinds = new(StringComparer.OrdinalIgnoreCase)
        {
            ["User"] = CommunicationEntityType.Internal, ["Admin"] = CommunicationEntityType.Internal,
            ["Intern"] = CommunicationEntityType.Internal, ["AccountUser"] = CommunicationEntityType.Internal,
            ["Client"] = CommunicationEntityType.Internal, ["Resident"] = CommunicationEntityType.Internal,
            ["Extern"] = CommunicationEntityType.ExternalDevice, ["External"] = CommunicationEntityType.ExternalDevice,
            ["ExternalContact"] = CommunicationEntityType.ExternalDevice, ["Contact"] = CommunicationEntityType.ExternalDevice,
            ["Concierges"] = CommunicationEntityType.Concierge,
            ["Door"] = CommunicationEntityType.Community, ["Doors"] = CommunicationEntityType.Community,
            ["Conference"] = CommunicationEntityType.CallGroup,
            ["Guest"] = CommunicationEntityType.QrCode, ["SelfChip"] = CommunicationEntityType.QrCode,
            ["Groups"] = CommunicationEntityType.Group, ["ExternalGroup"] = CommunicationEntityType.Group
        };

        /// <summary>The kind of <paramref name="entity"/>, or null when it has no entity type of a known kind.</summary>
        public static CommunicationEntityType? GetEntityType(object entity)
        {
            var type = entity as Enum ?? ReadProperty(entity, "EntityType") as Enum;
            if (type == null)
            {
                return null;
            }

            if (type is CommunicationEntityType kind)
            {
                return kind;
            }

            var name = type.ToString();
            if (EntityKinds.TryGetValue(name, out kind) || Enum.TryParse(name, true, out kind))
            {
                return kind;
            }

            return null;
        }

        /// <summary>The call number of <paramref name="entity"/>, or null when it has none.</summary>
        public static string GetCallNumber(object entity) => ReadProperty(entity, "CallNumber") as string;

        private static object ReadProperty(object entity, string name) => entity?.GetType().GetProperty(name)?.GetValue(entity);
    }
}

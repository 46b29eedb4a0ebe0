/*
 * Translates between user table enum values and their string names, using one static dictionary
 * shared by every instance; the unknown table maps to an empty string.
 */
using Tallavel.Access.DataPlugin.AccessMessages;
using System.Collections.Generic;
using System.Linq;

namespace Tallavel.Access.DataPlugin.Services
{
    internal class ServiceHelper
    {
        internal static readonly Dictionary<UserTable, string> UserTableMapping = new Dictionary<UserTable, string>
        {
            {UserTable.CallDetails, "callDetails"},
            {UserTable.GrabPic, "grabPic"},
            {UserTable.Voicemail, "voicemail"},
            {UserTable.AddressBook, "addrBook"},
            {UserTable.Unknown, ""},
        };

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for any enum value missing from the
        /// mapping.
        /// </summary>
        public string GetUserTableMapping(UserTable userTable) => UserTableMapping[userTable];

        /// <summary>
        /// A name with no match, including null, makes FirstOrDefault return a default pair, so the
        /// result is the enum's zero value.
        /// </summary>
        public UserTable GetUserTableMapping(string userTable) =>
            UserTableMapping.FirstOrDefault(x => x.Value.Equals(userTable)).Key;
    }
}

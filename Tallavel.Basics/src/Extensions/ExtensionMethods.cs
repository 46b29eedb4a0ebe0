namespace Tallavel.Basics.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;

    public static class ExtensionMethods
    {
        /// <summary>
        /// Copies the text into a read-only <see cref="SecureString"/>.
        /// </summary>
        public static SecureString ToSecureString(this string text)
        {
            var secure = new SecureString();
            foreach (var c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }

            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// Removes each of the given items from the collection.
        /// </summary>
        public static void RemoveAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Remove(item);
            }
        }
    }
}

/*
 * Converts between plain strings and SecureString. ToSecureString appends each character and then
 * seals the result as read-only. ToUnsecureString copies the secure contents into unmanaged
 * memory, reads them back as a string, and zeroes and frees that memory.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace Tallavel.Access.SipPlugin
{
   public static class ExtensionMethods
   {
      #region Methods

      public static SecureString ToSecureString(this string source)
      {
         if (source == null)
         {
            throw new ArgumentNullException(nameof(source));
         }
         
         // Aggregate's result selector calls MakeReadOnly only after every character has been
         // appended; an empty string yields an empty read-only SecureString.
         return source
            .Aggregate(new SecureString(), AppendChar, MakeReadOnly);
      }

      public static string ToUnsecureString(this SecureString source)
      {
         if (source == null)
         {
            throw new ArgumentNullException(nameof(source));
         }

         IntPtr unmanagedString = IntPtr.Zero;
         try
         {
            unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(source);
            return Marshal.PtrToStringUni(unmanagedString);
         }
         finally
         {
            // This runs even if reading the string back throws, so the unmanaged copy is always
            // zeroed and released.
            Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
         }
      }

      private static SecureString MakeReadOnly(SecureString ss)
      {
         ss.MakeReadOnly();
         return ss;
      }

      private static SecureString AppendChar(SecureString ss, char c)
      {
         ss.AppendChar(c);
         return ss;
      }

      #endregion
   }
}

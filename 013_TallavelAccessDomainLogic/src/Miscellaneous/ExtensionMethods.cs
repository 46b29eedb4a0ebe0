/*
 * String, collection and encryption extensions for the domain logic. Phone numbers are filtered
 * against a fixed character set, and bracketed substrings are cut out by position. An
 * ObservableCollection can be reordered in place, and sequences become dictionaries where later
 * keys overwrite earlier ones. Encrypt and Decrypt share the same guards and dispatch to RSA or
 * AES helpers, so a value must be decrypted with the same key and algorithm it was encrypted with.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Tallavel.Basics.Extensions;

namespace Tallavel.Access.DomainLogic.Miscellaneous
{
    internal static class ExtensionMethods
    {
        public static string ToCleanPhoneNumber(this string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return string.Empty;
            }

            var builder = new StringBuilder(phoneNumber.Length);

            // Keeps only digits, '*' and '#', in their original order; "+49 (0)123-45#" becomes
            // "49012345#".
            foreach (var n in phoneNumber.Where(x => phoneNumberAllowedCharacters_.Contains(x)))
            {
                builder.Append(n);
            }

            return builder.ToString();
        }

        public static string GetStringBetweenCharacters(this string input, char charFrom, char charTo)
        {
            int posFrom = input.IndexOf(charFrom);

            if (posFrom == -1)
            {
                return string.Empty;
            }

            // The search for charTo starts after charFrom, so both may be the same character. For
            // "<sip:100@host>" with '<' and '>', posFrom is 0, posTo is 13 and Substring(1, 12)
            // returns "sip:100@host". A missing delimiter on either side gives an empty string.
            var posTo = input.IndexOf(charTo, posFrom + 1);

            if (posTo == -1)
            {
                return string.Empty;
            }

            return input.Substring(posFrom + 1, posTo - posFrom - 1);
        }

        public static void Sort<T>(this ObservableCollection<T> collection,
            Comparison<T> comparison)
        {
            var sortableList = new List<T>(collection);

            sortableList.Sort(comparison);

            // Walks the sorted copy front to back and moves each item from its current index to
            // its sorted index, so the collection raises a Move notification per displaced item
            // instead of being rebuilt; items already in place are not touched.
            for (var i = 0; i < sortableList.Count; i++)
            {
                var oldIndex = collection.IndexOf(sortableList[i]);
                var newIndex = i;

                if (oldIndex != newIndex)
                {
                    collection.Move(oldIndex, newIndex);
                }
            }
        }

        public static Dictionary<TKey, TElement> SafeToDictionary<TSource, TKey, TElement>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            Func<TSource, TElement> elementSelector,
            IEqualityComparer<TKey> comparer = null)
        {
            // A null comparer gives the key type's default equality.
            var dictionary = new Dictionary<TKey, TElement>(comparer);

            if (source == null)
            {
                return dictionary;
            }

            foreach (var element in source)
            {
                // The indexer overwrites instead of throwing on a duplicate key, so for keys a, b,
                // a the last element for a wins.
                dictionary[keySelector(element)] = elementSelector(element);
            }

            return dictionary;
        }

        #region encryption

        public static string Encrypt(this string stringToEncrypt,
            string key,
            EncryptionAlgorithm algorithm = EncryptionAlgorithm.Rsa)
        {
            if (string.IsNullOrEmpty(stringToEncrypt))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Cannot encrypt using an empty key. Please supply an encryption key.");
            }

            // Every algorithm value other than Rsa takes the AES path.
            if (algorithm != EncryptionAlgorithm.Rsa)
            {
                return EncryptUsingAes(stringToEncrypt, key);
            }

            return EncryptUsingRsa(stringToEncrypt, key);
        }

        private static string EncryptUsingRsa(string stringToEncrypt, string key)
        {
            // The key string names a CSP key container rather than holding key bytes;
            // PersistKeyInCsp keeps the key pair in that container, so a later decrypt with the
            // same name finds the same pair.
            var cspParams = new CspParameters { KeyContainerName = key };
            var rsaProvider = new RSACryptoServiceProvider(cspParams)
                              {
                                  PersistKeyInCsp = true
                              };

            var bytesToEncrypt = Encoding.UTF8.GetBytes(stringToEncrypt);
            // Passing true selects OAEP padding, which caps the plaintext at the key size in bytes
            // minus 42; with a 1024-bit key that is 128 - 42 = 86 bytes of UTF-8, and longer input
            // throws.
            var bytesEncrypted = rsaProvider.Encrypt(bytesToEncrypt, true);

            return Convert.ToBase64String(bytesEncrypted);
        }

        private static string EncryptUsingAes(string stringToEncrypt, string key)
        {
            byte[] encrypted;

            // Reference for the Aes CBC implementation found at:
            // https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.aes?view=net-5.0
            var iv = new byte[16]; // no special initialization vector needed because every encrypting/decrypting codebase uses the same one

            using (var aesAlg = Aes.Create())
            {
                // The key's UTF-8 bytes become the AES key directly, so the key text must encode
                // to 16, 24 or 32 bytes or the setter throws.
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = iv;

                // Create an encryptor to perform the stream transform.
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))

                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        // Write all data to the stream.
                        swEncrypt.Write(stringToEncrypt);
                    }

                    // ToArray runs after the writer and crypto stream are disposed, which flushes
                    // the final padded block into msEncrypt; reading any earlier would miss that
                    // block.
                    encrypted = msEncrypt.ToArray();
                }
            }

            // Return base64 string
            return Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(
            this string stringToDecrypt,
            string key,
            EncryptionAlgorithm algorithm = EncryptionAlgorithm.Rsa)
        {
            if (string.IsNullOrEmpty(stringToDecrypt))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Cannot decrypt using an empty key. Please supply a decryption key.");
            }

            if (algorithm != EncryptionAlgorithm.Rsa)
            {
                return DecryptUsingAes(stringToDecrypt, key);
            }

            return DecryptUsingRsa(stringToDecrypt, key);
        }

        private static string DecryptUsingRsa(string stringToDecrypt, string key)
        {
            var cspParams = new CspParameters { KeyContainerName = key };
            var rsaProvider = new RSACryptoServiceProvider(cspParams)
                              {
                                  PersistKeyInCsp = true
                              };

            // Input must be Base64 text that EncryptUsingRsa produced with the same container
            // name, or FromBase64String or Decrypt throws.
            var bytesToDecrypt = Convert.FromBase64String(stringToDecrypt);
            var bytesPlainTextData = rsaProvider.Decrypt(bytesToDecrypt, true);

            return Encoding.UTF8.GetString(bytesPlainTextData);
        }

        private static string DecryptUsingAes(string stringToDecrypt, string key)
        {
            // Reference for the Aes CBC implementation found at:
            // https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.aes?view=net-5.0
            var iv = new byte[16]; // no special initialization vector needed because every encrypting/decrypting codebase uses the same one
            // Malformed Base64 throws here, before any AES setup.
            var bytesToDecrypt = Convert.FromBase64String(stringToDecrypt);

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = iv;

                // Create a decryptor to perform the stream transform.
                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (var memoryStream = new MemoryStream(bytesToDecrypt))
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (var streamReader = new StreamReader(cryptoStream))
                {
                    // Read the decrypted bytes from the decrypting stream and place them in a string.
                    return streamReader.ReadToEnd();
                }
            }
        }

        #endregion

        #region fields

        private static readonly HashSet<char> phoneNumberAllowedCharacters_ = new()
                                                                              {
                                                                                  '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '*', '#'
                                                                              };

        #endregion
    }
}

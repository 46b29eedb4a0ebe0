/*
 * String, parsing and sequence helpers. Encrypt and Decrypt form an inverse pair. Both run DES
 * with key and IV bytes taken from the first eight characters of their arguments; Encrypt emits
 * Base64 and Decrypt expects it. ToBoolean and ToInt turn unparsable text into false or a
 * caller-supplied default. Split chunks an array lazily, and MinBy and MaxBy pick, in a single
 * pass, the element whose projected key is smallest or largest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;

namespace Tallavel.Access.BusinessLogic
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// All three arguments must be non-empty, and key and initVector must have at least eight
        /// characters, or Substring throws and the catch rewraps the error. Only those eight
        /// characters count, so two keys that share them give the same output.
        /// </summary>
        public static string Encrypt(this string stringToEncrypt, string key, string initVector)
        {
            if (string.IsNullOrEmpty(stringToEncrypt))
            {
                throw new ArgumentNullException(nameof(stringToEncrypt));
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (string.IsNullOrEmpty(initVector))
            {
                throw new ArgumentNullException(nameof(initVector));
            }

            try
            {
                byte[] rgbIV = Encoding.UTF8.GetBytes(initVector.Substring(0, 8));
                byte[] rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
                byte[] input = Encoding.UTF8.GetBytes(stringToEncrypt);

                using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider())
                {
                    MemoryStream memStream = new MemoryStream();
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memStream, cryptoProvider.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(input, 0, input.Length);
                        // Writes the padded final block; it must run before memStream.ToArray, or
                        // the last block is missing from the result.
                        cryptoStream.FlushFinalBlock();
                    }

                    return Convert.ToBase64String(memStream.ToArray());
                }
            }
            catch (Exception e)
            {
                // Rethrown as a plain Exception with the original message and inner exception, so
                // callers see type Exception rather than the original type.
                throw new Exception(e.Message, e.InnerException);
            }
        }


        /// <summary>
        /// Reverses Encrypt given the same first eight characters of key and initVector. Malformed
        /// Base64 raises FormatException, which reaches the second catch and is rethrown with its
        /// original stack trace.
        /// </summary>
        public static string Decrypt(this string stringToDecrypt, string key, string initVector)
        {
            if (string.IsNullOrEmpty(stringToDecrypt))
            {
                throw new ArgumentNullException(nameof(stringToDecrypt));
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (string.IsNullOrEmpty(initVector))
            {
                throw new ArgumentNullException(nameof(initVector));
            }

            try
            {
                byte[] rgbIV = Encoding.UTF8.GetBytes(initVector.Substring(0, 8));
                byte[] rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
                // Turns spaces back into '+', the Base64 character that URL-style decoding turns
                // into a space.
                byte[] inputByteArray = Convert.FromBase64String(stringToDecrypt.Replace(" ", "+"));
                using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider())
                {
                    MemoryStream memStream = new MemoryStream();
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memStream, cryptoProvider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(inputByteArray, 0, inputByteArray.Length);
                        cryptoStream.FlushFinalBlock();
                    }

                    return Encoding.UTF8.GetString(memStream.ToArray());
                }
            }
            catch (CryptographicException)
            {
                //This will happen when the customer has changed the password!
                return string.Empty;
            }
            catch (Exception e)
            {
                ExceptionDispatchInfo.Capture(e).Throw();
            }

            // Never reached at run time, because Throw does not return.
            return string.Empty;
        }

        public static bool ToBoolean(this string value)
        {
            // Parsing ignores case, so "True" gives true, while null, "yes" or "1" give false.
            return (bool.TryParse(value, out bool result)) && result;
        }

        /// <summary>
        /// For example, "42" gives 42, while "4.2", null or "" give defaultValue.
        /// </summary>
        public static int ToInt(this string value, int defaultValue)
        {
            if (!int.TryParse(value, out int result))
            {
                return defaultValue;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Float division keeps the partial last chunk: length 10 and size 4 give 2.5, so i runs 0,
        /// 1, 2 and yields chunks of 4, 4 and 2. As an iterator, even the null check runs only on
        /// first enumeration, and each chunk is a deferred Skip/Take over the live array.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this T[] array, int size)
        {
            if (array == null)
            {
                throw new NullReferenceException();
            }

            for (int i = 0; i < (float)array.Length / size; i++)
            {
                yield return array.Skip(i * size).Take(size);
            }
        }

        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return MinBy(source, selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// An empty sequence throws InvalidOperationException. The selector runs once per element,
        /// and because the comparison is strict (&lt; 0), ties keep the earliest element.
        /// </summary>
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            ThrowIfNull(source, nameof(source));
            ThrowIfNull(selector, nameof(selector));
            ThrowIfNull(comparer, nameof(comparer));
            using (IEnumerator<TSource> sourceIterator = source.GetEnumerator())
            {
                if (!sourceIterator.MoveNext())
                {
                    throw new InvalidOperationException("Sequence contains no elements");
                }
                TSource min = sourceIterator.Current;
                TKey minKey = selector(min);
                while (sourceIterator.MoveNext())
                {
                    TSource candidate = sourceIterator.Current;
                    TKey candidateProjected = selector(candidate);
                    if (comparer.Compare(candidateProjected, minKey) < 0)
                    {
                        min = candidate;
                        minKey = candidateProjected;
                    }
                }
                return min;
            }
        }

        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return MaxBy(source, selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Mirrors MinBy; the strict &gt; 0 comparison keeps the first of several equal maxima.
        /// </summary>
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            ThrowIfNull(source, nameof(source));
            ThrowIfNull(selector, nameof(selector));
            ThrowIfNull(comparer, nameof(comparer));
            using (IEnumerator<TSource> sourceIterator = source.GetEnumerator())
            {
                if (!sourceIterator.MoveNext())
                {
                    throw new InvalidOperationException("Sequence contains no elements");
                }
                TSource max = sourceIterator.Current;
                TKey maxKey = selector(max);
                while (sourceIterator.MoveNext())
                {
                    TSource candidate = sourceIterator.Current;
                    TKey candidateProjected = selector(candidate);
                    if (comparer.Compare(candidateProjected, maxKey) > 0)
                    {
                        max = candidate;
                        maxKey = candidateProjected;
                    }
                }
                return max;
            }
        }

        /// <summary>
        /// Returns the value as object so the call can be chained; MinBy and MaxBy ignore the
        /// result.
        /// </summary>
        public static object ThrowIfNull(this object value, string parameter)
        {
            if (value == null) { throw new ArgumentNullException(parameter); }
            return value;
        }
    }
}

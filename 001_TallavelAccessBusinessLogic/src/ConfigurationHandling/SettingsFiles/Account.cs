namespace Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Newtonsoft.Json;

    /// <summary>
    /// A server account of the application settings. The password is stored encrypted in
    /// <see cref="Password"/>; <see cref="ClearPassword"/> reads and writes it in clear text.
    /// </summary>
    public class Account
    {
        private const int SaltSize = 16;
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int KeySize = 32;
        private const int KeyIterations = 100000;

        public string Server { get; set; } = string.Empty;

        public string User { get; set; } = string.Empty;

        /// <summary>
        /// The encrypted password as written to the settings file, empty for none.
        /// </summary>
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// The account the application logs on with.
        /// </summary>
        public bool Master { get; set; }

        public bool IsAccess5 { get; set; }

        /// <summary>
        /// The id of the network card to log on through.
        /// </summary>
        public string NetworkCard { get; set; } = string.Empty;

        /// <summary>
        /// The password in clear text. The key is bound to this machine and Windows user, so a
        /// settings file taken elsewhere gives an empty password, which has to be typed in again.
        /// </summary>
        [JsonIgnore]
        public string ClearPassword
        {
            get => Decrypt(Password);
            set => Password = Encrypt(value);
        }

        /// <summary>
        /// AES-GCM; the result is base64 of salt, nonce, tag and cipher text.
        /// </summary>
        private static string Encrypt(string clearText)
        {
            if (string.IsNullOrEmpty(clearText))
            {
                return string.Empty;
            }

            var plain = Encoding.UTF8.GetBytes(clearText);
            var data = new byte[SaltSize + NonceSize + TagSize + plain.Length];
            var salt = data.AsSpan(0, SaltSize);
            var nonce = data.AsSpan(SaltSize, NonceSize);
            RandomNumberGenerator.Fill(salt);
            RandomNumberGenerator.Fill(nonce);

            using (var aes = new AesGcm(DeriveKey(salt), TagSize))
            {
                aes.Encrypt(nonce, plain, data.AsSpan(SaltSize + NonceSize + TagSize), data.AsSpan(SaltSize + NonceSize, TagSize));
            }

            return Convert.ToBase64String(data);
        }

        private static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            try
            {
                var data = Convert.FromBase64String(cipherText);
                if (data.Length < SaltSize + NonceSize + TagSize)
                {
                    return string.Empty;
                }

                var plain = new byte[data.Length - SaltSize - NonceSize - TagSize];
                using (var aes = new AesGcm(DeriveKey(data.AsSpan(0, SaltSize)), TagSize))
                {
                    aes.Decrypt(data.AsSpan(SaltSize, NonceSize), data.AsSpan(SaltSize + NonceSize + TagSize), data.AsSpan(SaltSize + NonceSize, TagSize), plain);
                }

                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return string.Empty;
            }
        }

        private static byte[] DeriveKey(ReadOnlySpan<byte> salt)
        {
            var secret = Encoding.UTF8.GetBytes($"{Environment.MachineName}\\{Environment.UserDomainName}\\{Environment.UserName}");
            return Rfc2898DeriveBytes.Pbkdf2(secret, salt, KeyIterations, HashAlgorithmName.SHA256, KeySize);
        }
    }
}

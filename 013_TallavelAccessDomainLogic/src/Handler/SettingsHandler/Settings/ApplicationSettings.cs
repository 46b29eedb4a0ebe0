/*
 * Holds the general application options and the stored login that the settings handler writes to
 * JSON. In memory the password is kept only as bytes protected with ProtectedData for the current
 * Windows user, using a salt drawn fresh for each instance and never serialized. On disk it
 * appears under the JSON name "Password", produced by SecuredPassword with the Encrypt and Decrypt
 * extensions and Key. Each login accessor checks SaveLogin, so SaveLogin must hold its final value
 * before UserName or Password is set.
 */
using Tallavel.Access.DomainLogic.Handler.SettingsHandler.JsonConverter;
using Tallavel.Access.DomainLogic.Miscellaneous;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings
{
    /// <summary>
    ///     Application settings like language and theme.
    /// </summary>
    public class ApplicationSettings
    {
        private const string Key = "REPLACE_WITH_32_CHARACTER_KEY___";
        private readonly byte[] salt_;
        private string userName_;
        /// <summary>
        /// An empty array means no stored password.
        /// </summary>
        private byte[] password_ = Array.Empty<byte>();

        public string Language { get; set; } = "de-DE";

        public string Theme { get; set; } = "Tallavel Connect Dark Skin";

        [JsonConverter(typeof(JsonIpAddressConverter))]
        public IPAddress ServerAddress { get; set; } = IPAddress.None;

        public ApplicationSettings()
        {
            // 32 random bytes serve as entropy for Protect and Unprotect, so bytes protected by
            // one instance can only be unprotected by that same instance.
            salt_ = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt_);
            }
        }

        public bool AutoLogin { get; set; } = false;

        public bool SaveLogin { get; set; } = false;

        public bool StartWithWindows { get; set; } = false;

        public bool AlwaysOnTop { get; set; } = false;

        public bool CloseImmediately { get; set; } = false;

        public bool EnableFavorites { get; set; } = false;

        public bool SuspendScreenSaver { get; set; } = false;

        public bool AutoHide { get; set; } = false;

        public string UserName
        {
            // The name is kept while SaveLogin is false but reads back as empty, so it is also
            // serialized as empty.
            get => SaveLogin ? userName_ : string.Empty;
            set => userName_ = value;
        }

        [JsonIgnore]
        public string Password
        {
            get => SaveLogin && password_ != null && password_.Any() ? Encoding.UTF8.GetString(Unprotect(password_)) : string.Empty;
            // With SaveLogin false the value is dropped: setting a password and then turning
            // SaveLogin on still reads back empty.
            set => password_ = SaveLogin && !string.IsNullOrEmpty(value) ? Protect(Encoding.UTF8.GetBytes(value)) : Array.Empty<byte>();
        }

        [JsonPropertyName("Password")]
        public string SecuredPassword
        {
            // The clear text is re-encrypted with Key on every read, so the file holds this
            // ciphertext and not the user-bound protected bytes.
            get => string.IsNullOrEmpty(Password) ? Password : Password.Encrypt(Key);
            set
            {
                // While JSON is read this relies on SaveLogin having been applied already;
                // System.Text.Json applies properties in document order, and SaveLogin is declared
                // before this property.
                if (!SaveLogin || string.IsNullOrEmpty(value))
                {
                    password_ = Array.Empty<byte>();
                    return;
                }

                try
                {
                    Password = value.Decrypt(Key);
                }
                catch (FormatException e)
                {
                    Console.WriteLine(e);
                    Password = string.Empty;
                }
            }
        }

        internal void Update(LegacySettings.LegacyApplicationSettings value)
        {
            Language = value.Language;
            Theme = value.Theme;
            AutoLogin = value.AutoLogin;
            // SaveLogin is copied before the account fields, because the Password setter consults
            // it.
            SaveLogin = value.SaveLogin;
            StartWithWindows = value.StartWithWindows;
            AlwaysOnTop = value.AlwaysOnTop;
            CloseImmediately = value.CloseImmediately;
            EnableFavorites = value.EnableFavorites;
            SuspendScreenSaver = value.SuspendScreensaver;
            AutoHide = value.AutoHide;
            // Without accounts, the login and ServerAddress keep their current values.
            if (value.Accounts == null || value.Accounts.Count <= 0)
            {
                return;
            }

            // Only the first legacy account is migrated.
            var account = value.Accounts.First();
            UserName = account.User;
            Password = account.ClearPassword;
            // An unparsable server string becomes IPAddress.None, the same value as the default.
            ServerAddress = IPAddress.TryParse(account.Server, out var serverAddress) ? serverAddress : IPAddress.None;
        }

        private byte[] Protect(byte[] data)
        {
            try
            {
                // CurrentUser scope means only the same Windows user can unprotect; on failure the
                // error is logged and null is returned.
                return ProtectedData.Protect(data, salt_, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("Data was not encrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        private byte[] Unprotect(byte[] data)
        {
            try
            {
                return ProtectedData.Unprotect(data, salt_, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("Data was not decrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }
    }
}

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
        /// <summary>
        /// Key and init vector of the password encryption, bound to this machine and Windows user:
        /// a settings file taken elsewhere gives an empty password, which has to be typed in again.
        /// </summary>
        private static readonly string Secret = Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes($"{Environment.MachineName}\\{Environment.UserDomainName}\\{Environment.UserName}")));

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

        [JsonIgnore]
        public string ClearPassword
        {
            get => string.IsNullOrEmpty(Password) ? string.Empty : Password.Decrypt(Secret, Secret.Substring(8));
            set => Password = string.IsNullOrEmpty(value) ? string.Empty : value.Encrypt(Secret, Secret.Substring(8));
        }
    }
}

/*
 * Builds or edits a SipAccount fluently. Each With, At, Using and related method writes straight
 * onto one held account and returns the same factory, so calls can be chained. Execute hands back
 * that same instance. Create and the public constructor start from a new account, while Update
 * wraps an existing one, so its changes mutate the caller's object rather than a copy. Any setting
 * left uncalled keeps whatever value SipAccount already has.
 */
using Tallavel.Access.SipPlugin.Entities;
using Tallavel.Access.SipPlugin.Services.RegistrationService;

using System.Net;
using System.Security;

namespace Tallavel.Access.SipPlugin
{
   public class SipAccountFactory
   {
      #region Fields

      private readonly SipAccount sipAccount;

      #endregion

      #region Constructors

      /// <summary>
      /// Behaves the same as Create: it starts from a new SipAccount.
      /// </summary>
      public SipAccountFactory()
      {
         this.sipAccount = new SipAccount();
      }

      private SipAccountFactory(SipAccount sipAccount)
      {
         this.sipAccount = sipAccount;
      }

      #endregion

      #region Methods

      public static SipAccountFactory Create()
      {
         return new SipAccountFactory(new SipAccount());
      }

      public static SipAccountFactory Update(SipAccount account)
      {
         return new SipAccountFactory(account);
      }

      public SipAccountFactory WithAccountId(int id)
      {
         sipAccount.Id = id;
         return this;
      }

      public SipAccountFactory WithAuthenticationName(string authenticationName)
      {
         sipAccount.AuthenticationName = authenticationName;
         return this;
      }

      public SipAccountFactory WithDisplayName(string displayName)
      {
         sipAccount.DisplayName = displayName;
         return this;
      }

      /// <summary>
      /// The password is converted into a read-only SecureString; a null password throws
      /// ArgumentNullException from ToSecureString.
      /// </summary>
      public SipAccountFactory WithPassword(string password)
      {
         sipAccount.SecuredPassword = password.ToSecureString();
         return this;
      }

      /// <summary>
      /// Stores the caller's SecureString as given, with no conversion, so later changes the caller
      /// makes to it also reach the account.
      /// </summary>
      public SipAccountFactory WithSecurePassword(SecureString securePassword)
      {
         sipAccount.SecuredPassword = securePassword;
         return this;
      }

      public SipAccountFactory AtServer(IPAddress serverAddress)
      {
         sipAccount.ServerAddress = serverAddress;
         return this;
      }

      public SipAccountFactory UsingPort(int serverPort)
      {
         sipAccount.ServerPort = serverPort;
         return this;
      }

      /// <summary>
      /// Sets both address and port from the endpoint. When it is mixed with UsingPort or the other
      /// AtServer overload, whichever call comes last wins.
      /// </summary>
      public SipAccountFactory AtServer(IPEndPoint server)
      {
         sipAccount.ServerAddress = server.Address;
         sipAccount.ServerPort = server.Port;
         return this;
      }

      public SipAccountFactory UsingLocalAddress(IPAddress localAddress)
      {
         sipAccount.LocalAddress = localAddress;
         return this;
      }

      /// <summary>
      /// This only ever sets IsAccessServer to false.
      /// </summary>
      public SipAccountFactory AtNonAccessServer()
      {
         sipAccount.IsAccessServer = false;
         return this;
      }

      /// <summary>
      /// This only ever sets UseVirtualAudioDevices to true.
      /// </summary>
      public SipAccountFactory UsingVirtualAudioDevices()
      {
         sipAccount.UseVirtualAudioDevices = true;
         return this;
      }

      public SipAccountFactory UsingUserAgent(string userAgent)
      {
         sipAccount.UserAgent = userAgent;
         return this;
      }

      /// <summary>
      /// The value is stored unchanged.
      /// </summary>
      public SipAccountFactory ReRegisteringEvery(int seconds)
      {
         sipAccount.ReRegisterInterval = seconds;
         return this;
      }

      public SipAccountFactory AllowingParallelCalls(int numberOfParallaelCalls)
      {
         sipAccount.MaxSipLines = numberOfParallaelCalls;
         return this;
      }

      public SipAccountFactory WithOptionalUserName(string userName)
      {
         sipAccount.UserName = userName;
         return this;
      }

      public SipAccountFactory WithOptionalUserDomain(string userDomain)
      {
         sipAccount.UserDomain = userDomain;
         return this;
      }

      public SipAccountFactory UsingTransportation(TransportType transportType)
      {
         sipAccount.TransportType = transportType;
         return this;
      }

      public SipAccountFactory AndLogTo(LogLevel logLevel, string logFolder)
      {
         sipAccount.LogFolder = logFolder;
         sipAccount.LogLevel = logLevel;
         return this;
      }

      /// <summary>
      /// Clears the folder and sets LogLevel.None, undoing an earlier AndLogTo call; if AndLogTo
      /// comes later, it wins instead.
      /// </summary>
      public SipAccountFactory WithoutLogging()
      {
         sipAccount.LogFolder = string.Empty;
         sipAccount.LogLevel = LogLevel.None;
         return this;
      }

      /// <summary>
      /// Both bounds are stored as given, with no check that minPort is below maxPort.
      /// </summary>
      public SipAccountFactory AndRtpPortRange(int minPort, int maxPort)
      {
         sipAccount.MinimumAudioPort = minPort;
         sipAccount.MaximumAudioPort = maxPort;
         return this;
      }

      /// <summary>
      /// Returns the held account itself, so builder calls made after Execute still change the
      /// returned object.
      /// </summary>
      public SipAccount Execute()
      {
         return sipAccount;
      }

      #endregion
   }
}

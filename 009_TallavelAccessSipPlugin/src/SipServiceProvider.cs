/*
 * Gives access to the registration, phone, SSMP and config services. Each property calls the
 * matching factory method on every read, so whether two reads return the same instance depends
 * entirely on the factory.
 */
using JetBrains.Annotations;

using Tallavel.Access.SipPlugin.Services;
using Tallavel.Access.SipPlugin.Services.ConfigService;
using Tallavel.Access.SipPlugin.Services.PhoneService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;
using Tallavel.Access.SipPlugin.Services.SsmpService;

namespace Tallavel.Access.SipPlugin
{
   internal class SipServiceProvider : ISipServiceProvider
   {
      #region Fields

      private readonly IServiceFactory serviceFactory;

      #endregion

      #region Constructors

      /// <summary>
      /// NotNull is only an annotation; a null factory is stored as is and fails with a
      /// NullReferenceException on the first property read.
      /// </summary>
      public SipServiceProvider([NotNull] IServiceFactory serviceFactory)
      {
         this.serviceFactory = serviceFactory;
      }

      #endregion

      #region Properties

      public IRegistrationService RegistrationService =>
         this.serviceFactory.CreateRegistrationService();

      public IPhoneService PhoneService =>
         this.serviceFactory.CreatePhoneService();

      public ISsmpService SsmpService =>
         this.serviceFactory.CreateSsmpService();

      public IConfigService ConfigService =>
         this.serviceFactory.CreateConfigService();

      #endregion
   }
}

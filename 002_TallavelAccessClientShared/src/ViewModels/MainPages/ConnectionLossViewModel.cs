/*
 * Backs the page shown after the connection is lost. When the page opens, it copies the session's
 * user name, password and server address into bindable properties. Until something else sets the
 * feedback, that feedback shows a translated server-shutdown message. Its cancel command asks the
 * master page controller to close the application. Each setter stores the value and raises a
 * change notification so bound views refresh.
 */
using System.Windows.Input;
using System.Windows.Threading;
using Gu.Localization;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Controller.MasterPageViewController;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.Localization;
using Tallavel.Access.Utilities;

namespace Tallavel.Access.ClientShared.ViewModels.MainPages
{
    public class ConnectionLossViewModel : MainPageViewModel
    {
        private readonly IMasterPageViewController masterPageViewController_;
        private readonly SessionData sessionData_;

        private string password_ = string.Empty;
        private string userName_ = string.Empty;
        private string ipAddress_ = string.Empty;

        /// <summary>
        /// The initial feedback text is resolved once, at construction, in the culture current at
        /// that moment. The ErrorHandling option passed here controls what Translate returns when
        /// the key cannot be translated.
        /// </summary>
        private string connectionFeedback_ = Translate.Key("ServerShutdown", ErrorHandling.ReturnErrorInfoPreserveNeutral);

        public ConnectionLossViewModel(ILogger loggerParam,  AppCommons appCommons, Dispatcher dispatcher,
                                       IMasterPageViewController masterPageViewControllerParam,
                                       SessionData sessionData)
            : base(loggerParam, appCommons, dispatcher)
        {
            this.masterPageViewController_ = masterPageViewControllerParam;
            this.sessionData_ = sessionData;

            CancelCommand = new SmartRelayCommand(CancelCommandExecute);
        }

        public ICommand CancelCommand { get; }
        public override string DisplayName => "ConnectionLossViewModel";
        /// <summary>
        /// Recomputed on every read by putting "v " in front of the application version string.
        /// </summary>
        public static string VersionInfo => "v " + Utils.GetApplicationVersion(false);
        
        public string IpAddress
        {
            get { return ipAddress_; }
            set
            {
                ipAddress_ = value;
                OnPropertyChanged(nameof(IpAddress));
            }
        }

        public string UserName
        {
            get { return userName_; }
            set
            {
                userName_ = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string Password
        {
            get { return password_; }
            set
            {
                password_ = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public string ConnectionFeedback
        {
            get { return connectionFeedback_; }
            set
            {
                // Null is ignored, so the message keeps its last text instead of clearing. An
                // empty string still replaces it.
                if(value == null) return;

                connectionFeedback_ = value;
                OnPropertyChanged(nameof(ConnectionFeedback));
            }
        }

        /// <summary>
        /// Runs each time the page is shown, so the fields reflect the session data at that moment
        /// rather than at construction.
        /// </summary>
        public override void PageOpening()
        {
            base.PageOpening();
            UserName = sessionData_.AuthId;
            Password = sessionData_.Password;

            // Interpolation turns ServerIpAddress into its string form. A null address becomes an
            // empty string.
            IpAddress = $"{sessionData_.ServerIpAddress}";
        }

        /// <summary>
        /// Nothing on this page needs checking, so validation always passes.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Cancel does not try to reconnect. It only requests that the whole application close.
        /// </summary>
        private void CancelCommandExecute()
        {
            masterPageViewController_.ApplicationCloseRequested();
        }
    }
}

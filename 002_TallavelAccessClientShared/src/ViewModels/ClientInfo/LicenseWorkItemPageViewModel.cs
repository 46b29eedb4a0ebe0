/*
 * Backs the license page, exposing the localized license resource as text with a fallback message
 * when that text is empty; the page holds no state, so its lifecycle hooks do nothing.
 */
using Ninject;
using Ninject.Extensions.Logging;
using System.Text;
using System.Windows.Threading;
using Localize = Tallavel.Access.ClientShared.Properties.Resources;

namespace Tallavel.Access.ClientShared.ViewModels.ClientInfo
{
    public sealed class LicenseWorkItemPageViewModel : WorkItemPageBaseViewModel
    {
        public LicenseWorkItemPageViewModel(
            [Named("Ninject.Extensions.Logging.ILogger")] ILogger logger,
            [Named("Dispatcher pointing to MainWindow")] Dispatcher dispatcher)
            : base(logger, dispatcher)
        {
        }

        /// <summary>
        /// Reads the resource on every get. A non-empty resource is returned unchanged, and an
        /// empty one yields the fallback sentence followed by a newline. The builder is sized to
        /// the resource length, which is zero in the fallback case.
        /// </summary>
        public string LicensingText
        {
            get
            {
                var content = Localize.license;

                var contentBuilder = new StringBuilder(content.Length);
                if (!string.IsNullOrEmpty(content))
                {
                    _ = contentBuilder.Append(content);
                }
                else
                {
                    _ = contentBuilder.AppendLine("No licensing file available.");
                }

                return contentBuilder.ToString();
            }
        }

        public override string DisplayName => nameof(LicenseWorkItemPageViewModel);

        public override void PageOpening()
        {
        }

        public override void PageClosing(bool isShutDown = false)
        {
        }
    }
}

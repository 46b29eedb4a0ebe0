/*
 * Exposes the license text stored in the project resources for the licensing page. When that
 * resource is empty, it shows a fixed notice that the text is unavailable. The page has nothing to
 * validate.
 */
namespace Tallavel.Access.Commons.UpdatePage.ViewModels
{
    using System.Text;

    using Tallavel.Access.Commons.Properties;
    using Tallavel.Access.Commons.TallavelConnect.ViewModels;

    public class LicensingPageViewModel : PageViewModelBase
    {
        public static string LicensingText
        {
            get
            {
                var mt = Resources.license;

                var sb = new StringBuilder(mt.Length);
                // An empty resource yields the fallback notice followed by a line break. Otherwise
                // the resource text is returned exactly as stored.
                if (!string.IsNullOrEmpty(mt))
                {
                    sb.Append(mt);
                }
                else
                {
                    sb.AppendLine("No licensing file available.");
                }

                return sb.ToString();
            }
        }

        public override string DisplayName => "LicensingPageViewModel";

        public override bool IsValid()
        {
            // Nothing to validate yet, we do have static values binded now.
            return true;
        }
    }
}

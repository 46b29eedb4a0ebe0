/*
 * Supplies the about page with a product name, chosen by whether the application type is
 * Concierge, and with a version string. It also supplies a release date and time, taken from the
 * last write time of the executing assembly's file. The date and time are static properties that
 * read the file system again on each get. The page has nothing to validate.
 */
namespace Tallavel.Access.Commons.UpdatePage.ViewModels
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    using Tallavel.Access.BusinessLogic;
    using Tallavel.Access.BusinessLogic.Other;
    using Tallavel.Access.Commons.TallavelConnect.ViewModels;
    using Tallavel.Access.Utilities;

    public class AboutPageViewModel : PageViewModelBase
    {
        public AboutPageViewModel(AppCommons commons)
        {
            if (commons == null)
            {
                throw new ArgumentNullException(nameof(commons));
            }

            // Any application type other than Concierge gets the second product name.
            this.ProductName = commons.ApplicationType.Equals(AppType.Concierge) ? "Access Software Concierge ASC 170" : "Access Software Haustelefon ASHT 170";
        }

        public static string VersionInfo => "v " + Utils.GetApplicationVersion(false);

        public static string DateOfRelease
        {
            get
            {
                var fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
                // The release date shown is the file's last write time, not a value stored in the
                // build. For example, a file written on 5 March 2024 shows 05.03.2024.
                return fi.LastWriteTime.ToString("dd.MM.yyyy", CultureInfo.CurrentCulture);
            }
        }

        public static string TimeOfRelease
        {
            get
            {
                var fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
                // In a custom format string, ':' is the culture's time separator, so
                // CurrentCulture can change the character shown between the parts.
                return fi.LastWriteTime.ToString("HH:mm:ss", CultureInfo.CurrentCulture);
            }
        }

        public string ProductName { get; }

        public override string DisplayName => "AboutPageViewModel";

        public override bool IsValid()
        {
            // Nothing to validate yet, we do have static values binded now.
            return true;
        }
    }
}

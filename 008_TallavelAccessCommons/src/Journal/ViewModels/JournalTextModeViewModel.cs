/*
 * Page in the journal that declares no state, commands or handlers of its own. It supplies only
 * its type name as the display name and always reports itself valid, so everything else comes from
 * PageViewModelBase.
 */
using System.ComponentModel;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;

namespace Tallavel.Access.Commons.Journal.ViewModels
{
    /// <summary>The journal text mode view model.</summary>
    public class JournalTextModeViewModel : PageViewModelBase
    {


        /// <summary>Gets the display name.</summary>
        public override string DisplayName
        {
            get
            {
                return nameof(JournalTextModeViewModel);
            }
        }

        /// <summary>The is valid.</summary>
        /// <returns>The is valid.</returns>
        public override bool IsValid()
        {
            return true;
        }
    }
}

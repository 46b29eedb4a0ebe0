/*
 * Page view model with no content of its own, a fixed display name, and always valid.
 */
namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
    public class EmptyPageViewModel : PageViewModelBase
    {
        #region Properties

        public override string DisplayName => nameof(EmptyPageViewModel);

        #endregion

        public EmptyPageViewModel() { }
        public override bool IsValid() => true;
    }
}

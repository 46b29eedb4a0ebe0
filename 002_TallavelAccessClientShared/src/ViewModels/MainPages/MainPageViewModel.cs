using Tallavel.Access.DomainLogic.Miscellaneous;
using Ninject.Extensions.Logging;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.MainPages
{
    /// <summary>
    /// Base for main pages. Derived pages attach event handlers in PageOpening and detach them in
    /// PageClosing.
    /// </summary>
    public abstract class MainPageViewModel : ViewModelBase
    {
        protected MainPageViewModel(ILogger loggerParam, AppCommons appCommons, Dispatcher dispatcher) : base(loggerParam)
        {
            AppCommons = appCommons;
            Dispatcher = dispatcher;
        }

        protected Dispatcher Dispatcher { get; }
        protected AppCommons AppCommons { get; }

        public abstract bool IsValid();

        public virtual void PageOpening()
        {
            //Hook to do logic when page is opening.
        }

        public virtual void PageClosing()
        {
            //Hook to do logic when page is closing.
        }
    }
}

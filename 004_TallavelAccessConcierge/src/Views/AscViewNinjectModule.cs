using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.Concierge.Views.MainPages;

namespace Tallavel.Access.Concierge.Views
{
    /// <summary>
    /// Binds the main window and the factory that builds it around its view model.
    /// </summary>
    public class AscViewNinjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ConciergeWindowView>().ToSelf();

            // The view is bound ToSelf with the default transient scope, so each factory call builds
            // a new view.
            Bind<IAscViewFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
        }
    }
}

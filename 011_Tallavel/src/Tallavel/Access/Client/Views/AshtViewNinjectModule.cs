/*
 * Binds both main window views to themselves so Ninject constructs them, and generates
 * IAshtViewFactory as a factory proxy with a custom instance provider.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.Client.Views.MainPages;
using Tallavel.Access.Client.Views.Widget;

namespace Tallavel.Access.Client.Views
{
  public class AshtViewNinjectModule : NinjectModule
  {
    public override void Load()
    {
      Bind<ClientMainWindowView>()
        .ToSelf();

      Bind<WidgetMainWindowView>()
        .ToSelf();

      Bind<IAshtViewFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
    }
  }
}

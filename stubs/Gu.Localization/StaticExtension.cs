// Stand-in for the `gu:Static` markup extension of Gu.Wpf.Localization (not served by NuGet), written for this
// project from its XAML: it yields the value of the named static member, as WPF's own x:Static does.
[assembly: System.Windows.Markup.XmlnsDefinition("http://gu.se/Localization", "Gu.Wpf.Localization")]
[assembly: System.Windows.Markup.XmlnsPrefix("http://gu.se/Localization", "gu")]

namespace Gu.Wpf.Localization
{
    public class StaticExtension : System.Windows.Markup.StaticExtension
    {
        public StaticExtension()
        {
        }

        public StaticExtension(string member)
            : base(member)
        {
        }
    }
}

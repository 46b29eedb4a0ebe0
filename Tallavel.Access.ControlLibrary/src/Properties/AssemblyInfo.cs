using System.Windows;
using System.Windows.Markup;

// Default styles of the controls are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// The views map the controls, converters and static resource classes through this URI (prefix "cc").
[assembly: XmlnsDefinition("http://schemas.tallavel.de/client/controlLibrary/schema/2022/xaml", "Tallavel.Access.ControlLibrary.Controls")]
[assembly: XmlnsDefinition("http://schemas.tallavel.de/client/controlLibrary/schema/2022/xaml", "Tallavel.Access.ControlLibrary.Converters")]
[assembly: XmlnsDefinition("http://schemas.tallavel.de/client/controlLibrary/schema/2022/xaml", "Tallavel.Access.ControlLibrary.Themes")]
[assembly: XmlnsPrefix("http://schemas.tallavel.de/client/controlLibrary/schema/2022/xaml", "cc")]

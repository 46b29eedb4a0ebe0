using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Tab item in the look of the library; also used on its own as a filter tab.</summary>
    public class TallavelScrollableTabItem : TabItem
    {
        static TallavelScrollableTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelScrollableTabItem), new FrameworkPropertyMetadata(typeof(TallavelScrollableTabItem)));
        }
    }
}

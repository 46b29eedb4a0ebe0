using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.ActiveCameraArea
{
    public partial class ActiveCameraAreaView
    {
        /// <summary>
        /// Only loads the XAML; controls are declared there.
        /// </summary>
        public ActiveCameraAreaView()
        {
            InitializeComponent();
        }
    }
}

namespace Tallavel.Access.Concierge.Views.SystemFunctions
{
    /// <summary>
    /// Interaction logic for SystemFunctionsWorkPageView.xaml
    /// </summary>
    public partial class SystemFunctionsWorkPageView
    {
        /// <inheritdoc />
        public SystemFunctionsWorkPageView()
        {
            // Only loads the XAML menu. The page has no further logic.
            InitializeComponent();
        }
    }
}

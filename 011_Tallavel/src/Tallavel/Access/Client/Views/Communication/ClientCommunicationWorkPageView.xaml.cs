/*
 * Code-behind for a user control that only loads its XAML-defined layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Communication;

public partial class ClientCommunicationWorkPageView : UserControl
{
    public ClientCommunicationWorkPageView()
    {
        InitializeComponent();
    }
}

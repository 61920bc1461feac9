/*
 * Calls ConnectionsViewModel.LoadAsync on every Loaded event, which can fire more than once, and
 * does nothing for any other data context.
 */
using System.Windows;
using System.Windows.Controls;
using Tallatro.Terminal.ViewModels;

namespace Tallatro.Terminal.Views;

public partial class ConnectionsView : UserControl
{
    public ConnectionsView()
    {
        InitializeComponent();
        Loaded += async (_, __) =>
        {
            if (DataContext is ConnectionsViewModel vm)
                await vm.LoadAsync();
        };
    }
}

/*
 * Re-applies the TradesViewModel filter each time the view is loaded and ignores any other data
 * context.
 */
using Tallatro.Terminal.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Tallatro.Terminal.Views;

public partial class TradesView : UserControl
{
    public TradesView()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            if (DataContext is TradesViewModel vm)
                vm.RefreshFilter();
        };
    }
}

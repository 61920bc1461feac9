/*
 * Code-behind for the filter bar control that only loads its XAML.
 */
using System.Windows.Controls;

namespace Tallatro.Terminal.Views.Controls;

public partial class GlobalFilterBar : UserControl
{
    public GlobalFilterBar()
    {
        InitializeComponent();
    }
}

/*
 * Code-behind for the appearance page that only loads its XAML.
 */
using Tallatro.WpfUI.Infrastructure;
using System.Windows;
using System.Windows.Controls;

namespace Tallatro.Terminal.Views;

public partial class AppearanceView : UserControl
{
    public AppearanceView()
    {
        InitializeComponent();
    }
}

/*
 * Handles mouse-wheel scrolling for the whole view by forwarding it to ResultsScroll.
 */
using Tallatro.WpfUI.Infrastructure;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tallatro.Terminal.Views;

public partial class ResultsView : UserControl
{
    public ResultsView()
    {
        InitializeComponent();
        PreviewMouseWheel += OnPreviewMouseWheel;
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Delta is positive when wheeling up, so subtracting it scrolls up. Handled stops nested
        // controls from scrolling as well.
        ResultsScroll.ScrollToVerticalOffset(ResultsScroll.VerticalOffset - e.Delta);
        e.Handled = true;
    }
}

using System.Windows;

namespace Tallatro.WpfUI.Infrastructure.WhatsNew;

public partial class WhatsNewWindow : Window
{
    public WhatsNewWindow()
    {
        InitializeComponent();
    }
}

using System.Windows.Controls;

namespace Tallatro.WpfUI.Controls;

/// <summary>Left panel of the sign-in window: product name, version and copyright.</summary>
public partial class BrandPanel : UserControl
{
    public BrandPanel()
    {
        InitializeComponent();
    }

    public string VersionText { get => VersionBlock.Text; set => VersionBlock.Text = value; }

    public string CopyrightText { get => CopyrightBlock.Text; set => CopyrightBlock.Text = value; }
}

/*
 * Shows update download progress. SetProgress moves the bar and percent text from any thread, but
 * SetVersion has no dispatch and needs the UI thread.
 */
using System.Windows;

namespace Tallatro.Terminal;

public partial class UpdateWindow : Window
{
    public UpdateWindow()
    {
        InitializeComponent();
    }

    public void SetVersion(string v)
    {
        VersionLabel.Text = $"Загрузка обновления {v}…";
    }

    public void SetProgress(int percent)
    {
        Dispatcher.Invoke(() =>
        {
            Bar.Value = percent;
            PercentLabel.Text = $"{percent}%";
        });
    }
}

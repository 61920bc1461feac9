using System.Windows;

namespace Tallatro.WpfUI.Infrastructure.Dialogs;

/// <summary>Alerts as modal message boxes over the main window, shown on the UI thread.</summary>
public sealed class AlertService : IAlertService
{
    public Task InfoAsync(string title, string message) => Show(title, message, MessageBoxImage.Information);

    public Task ErrorAsync(string title, string message) => Show(title, message, MessageBoxImage.Error);

    public Task WarningAsync(string title, string message) => Show(title, message, MessageBoxImage.Warning);

    private static Task Show(string title, string message, MessageBoxImage image)
        => Application.Current.Dispatcher.InvokeAsync(() =>
        {
            if (Application.Current.MainWindow is { IsVisible: true } owner)
                MessageBox.Show(owner, message, title, MessageBoxButton.OK, image);
            else
                MessageBox.Show(message, title, MessageBoxButton.OK, image);
        }).Task;
}

/*
 * While closing, the main window records in user preferences whether each connector is currently
 * connected and saves them. Once the window has closed, it shuts the whole application down.
 */
using Microsoft.Extensions.DependencyInjection;
using Tallatro.Connectors.Abstractions;
using Tallatro.WpfUI.Infrastructure;
using System.ComponentModel;
using System.Linq;
using Wpf.Ui.Controls;

namespace Tallatro.Terminal.Views;

public partial class MainWindow : FluentWindow
{
    public MainWindow()
    {
        InitializeComponent();
        Closing += OnWindowClosing;
        Closed += (_, _) => System.Windows.Application.Current.Shutdown();
    }

    private void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        try
        {
            var app = (App)System.Windows.Application.Current;
            var manager = app.ServiceProvider.GetService<IConnectorManager>();
            var prefs = app.ServiceProvider.GetService<IUserPrefs>();
            if (manager is not null && prefs is not null)
            {
                // Only Connected maps to true, so Connecting or Reconnecting connectors are stored
                // as false.
                prefs.ConnectorStates = manager.Statuses.ToDictionary(
                    s => s.ConnectorId,
                    s => s.State == ConnectionState.Connected);
                prefs.Save();
            }
        }
        catch { }
    }
}

/*
 * Backs the connections page. It lists one row for each connector status the connector manager
 * reports and keeps those rows current from the manager's StatusChanged event. It also runs an add
 * form that saves a new connector config and registers that config with the manager. Row commands
 * receive the row as their parameter and pass its connector id to the manager. Deleting a row also
 * removes the stored config. Enabled trading adapters are fetched from the API to fill the add
 * form's adapter choice. Collection changes go through Dispatch so they run on the UI thread.
 */
using System.Collections.ObjectModel;
using Tallatro.Connectors;
using Tallatro.Connectors.Abstractions;
using Tallatro.Client.Api;
using Tallatro.Shared.DTOs.Trading;
using Tallatro.WpfUI.Infrastructure;
using Tallatro.WpfUI.Infrastructure.Dialogs;
using System.Windows;

namespace Tallatro.Terminal.ViewModels;

public sealed class ConnectionsViewModel : ObservableObject, IHasPageTitle
{
    private readonly IConnectorManager _manager;
    private readonly ConnectorConfigService _configService;
    private readonly ITradingAdaptersApi _adaptersApi;
    private readonly IAlertService _alert;

    public string PageTitle => "Подключения";

    /// <summary>
    /// RefreshAsync rebuilds this list in full, and OnStatusChanged patches it one row at a time.
    /// Both change it only through Dispatch.
    /// </summary>
    public ObservableCollection<ConnectorRowViewModel> Connectors { get; } = new();
    /// <summary>
    /// Holds only adapters whose IsEnabled flag is set. SaveNewConnectorAsync reads the Id of the
    /// chosen entry.
    /// </summary>
    public ObservableCollection<AdapterOption> AvailableAdapters { get; } = new();

    private bool _isAddPanelOpen;
    public bool IsAddPanelOpen { get => _isAddPanelOpen; set { _isAddPanelOpen = value; OnPropertyChanged(nameof(IsAddPanelOpen)); } }

    private AdapterOption? _selectedAdapter;
    public AdapterOption? SelectedAdapter { get => _selectedAdapter; set { _selectedAdapter = value; OnPropertyChanged(nameof(SelectedAdapter)); } }

    private bool _newAutoConnect = true;
    public bool NewAutoConnect { get => _newAutoConnect; set { _newAutoConnect = value; OnPropertyChanged(nameof(NewAutoConnect)); } }

    private string _newApiKey = string.Empty;
    public string NewApiKey { get => _newApiKey; set { _newApiKey = value; OnPropertyChanged(nameof(NewApiKey)); } }

    private string _newApiSecret = string.Empty;
    public string NewApiSecret { get => _newApiSecret; set { _newApiSecret = value; OnPropertyChanged(nameof(NewApiSecret)); } }

    private string _newPassword = string.Empty;
    public string NewPassword { get => _newPassword; set { _newPassword = value; OnPropertyChanged(nameof(NewPassword)); } }

    /// <summary>
    /// ResetAddForm repeats these defaults. A change here must be made there too, or the form will
    /// show different values after its first save or close.
    /// </summary>
    private string _newHost = "127.0.0.1";
    public string NewHost { get => _newHost; set { _newHost = value; OnPropertyChanged(nameof(NewHost)); } }

    private int _newPort = 34130;
    public int NewPort { get => _newPort; set { _newPort = value; OnPropertyChanged(nameof(NewPort)); } }

    public RelayCommand OpenAddPanelCommand { get; }
    public RelayCommand CloseAddPanelCommand { get; }
    public AsyncRelayCommand SaveNewCommand { get; }
    public AsyncRelayCommand RefreshCommand { get; }
    public AsyncRelayCommand ConnectRowCommand { get; }
    public AsyncRelayCommand DisconnectRowCommand { get; }
    public AsyncRelayCommand DeleteRowCommand { get; }
    public AsyncRelayCommand CancelConnectRowCommand { get; }

    public ConnectionsViewModel(
        IConnectorManager manager,
        ConnectorConfigService configService,
        ITradingAdaptersApi adaptersApi,
        IAlertService alert)
    {
        _manager       = manager;
        _configService = configService;
        _adaptersApi   = adaptersApi;
        _alert         = alert;

        // OnStatusChanged dispatches to the UI thread before it touches any rows.
        _manager.StatusChanged += OnStatusChanged;

        OpenAddPanelCommand      = new RelayCommand(() => IsAddPanelOpen = true);
        CloseAddPanelCommand     = new RelayCommand(ResetAddForm);
        SaveNewCommand           = new AsyncRelayCommand(SaveNewConnectorAsync);
        RefreshCommand           = new AsyncRelayCommand(RefreshAsync);
        // Row commands take the bound row as the command parameter. Anything that is not a
        // ConnectorRowViewModel becomes null, and the handler then returns without acting.
        ConnectRowCommand        = new AsyncRelayCommand(obj => ConnectRowAsync(obj as ConnectorRowViewModel));
        DisconnectRowCommand     = new AsyncRelayCommand(obj => DisconnectRowAsync(obj as ConnectorRowViewModel));
        DeleteRowCommand         = new AsyncRelayCommand(obj => DeleteRowAsync(obj as ConnectorRowViewModel));
        // Cancelling a pending connect is handled exactly like a disconnect of that connector id.
        CancelConnectRowCommand  = new AsyncRelayCommand(obj => DisconnectRowAsync(obj as ConnectorRowViewModel));
    }

    /// <summary>
    /// Rows are rebuilt before adapters are fetched. The list therefore appears even when the
    /// adapter request fails, and that failure is reported through an alert rather than thrown.
    /// </summary>
    public async Task LoadAsync()
    {
        await RefreshAsync();
        await LoadAdaptersAsync();
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. It clears the rows and refills them from
    /// the manager's current statuses, so rows follow the order in which the manager lists them.
    /// </summary>
    private Task RefreshAsync()
    {
        Dispatch(() =>
        {
            Connectors.Clear();
            foreach (var status in _manager.Statuses)
            {
                // A status with no stored config still gets a row, shown with a default config of
                // type TallatroReal.
                var config = _manager.GetConfig(status.ConnectorId)
                    ?? new ConnectorConfig { Id = status.ConnectorId, Type = ConnectorType.TallatroReal };
                Connectors.Add(new ConnectorRowViewModel(status, config));
            }
        });
        return Task.CompletedTask;
    }

    private async Task LoadAdaptersAsync()
    {
        try
        {
            var adapters = await _adaptersApi.GetAllAsync();
            Dispatch(() =>
            {
                AvailableAdapters.Clear();
                foreach (var a in adapters.Where(a => a.IsEnabled))
                    AvailableAdapters.Add(new AdapterOption(a.Id, a.Name, a.AdapterType));
            });
        }
        catch (Exception ex)
        {
            await _alert.ErrorAsync("Ошибка загрузки адаптеров", ex.Message);
        }
    }

    /// <summary>
    /// An adapter must be chosen first. Blank or whitespace-only fields are sent as null, any
    /// occurrence of "localhost" in the host is rewritten to the same literal used as the form's
    /// default, and a port of zero or below is sent as null. The form is reset and the list rebuilt
    /// only after both the save and the manager update succeed. A failure in either keeps the form
    /// contents and shows an error.
    /// </summary>
    private async Task SaveNewConnectorAsync()
    {
        if (SelectedAdapter == null)
        {
            await _alert.InfoAsync("Ошибка", "Выберите адаптер");
            return;
        }

        try
        {
            var config = await _configService.SaveAsync(
                SelectedAdapter.Id,
                NewAutoConnect,
                NullIfEmpty(NewApiKey),
                NullIfEmpty(NewApiSecret),
                NullIfEmpty(NewPassword),
                NullIfEmpty(NewHost)?.Replace("localhost", "127.0.0.1"),
                NewPort > 0 ? NewPort : null);

            await _manager.AddOrUpdateAsync(config);
            ResetAddForm();
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            await _alert.ErrorAsync("Ошибка сохранения", ex.Message);
        }
    }

    private async Task ConnectRowAsync(ConnectorRowViewModel? row)
    {
        if (row == null) return;
        await _manager.ConnectAsync(row.Status.ConnectorId);
    }

    private async Task DisconnectRowAsync(ConnectorRowViewModel? row)
    {
        if (row == null) return;
        await _manager.DisconnectAsync(row.Status.ConnectorId);
    }

    private async Task DeleteRowAsync(ConnectorRowViewModel? row)
    {
        if (row == null) return;
        try
        {
            // The manager drops the connector before its stored config is deleted. If the removal
            // throws, the config stays in place and the error is shown.
            await _manager.RemoveAsync(row.Status.ConnectorId);
            await _configService.DeleteAsync(row.Status.ConnectorId);
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            await _alert.ErrorAsync("Ошибка удаления", ex.Message);
        }
    }

    /// <summary>
    /// Upserts by connector id. An existing row has its Status replaced, and an unknown id gets a
    /// new row built with its config, or with the same default that RefreshAsync uses.
    /// </summary>
    private void OnStatusChanged(object? sender, ConnectorStatus status)
    {
        Dispatch(() =>
        {
            var existing = Connectors.FirstOrDefault(r => r.Status.ConnectorId == status.ConnectorId);
            if (existing != null)
            {
                existing.Status = status;
            }
            else
            {
                var config = _manager.GetConfig(status.ConnectorId)
                    ?? new ConnectorConfig { Id = status.ConnectorId, Type = ConnectorType.TallatroReal };
                Connectors.Add(new ConnectorRowViewModel(status, config));
            }
        });
    }

    /// <summary>
    /// Closes the panel and puts every field back to its initial value. It runs both when the form
    /// is closed and after a successful save.
    /// </summary>
    private void ResetAddForm()
    {
        IsAddPanelOpen   = false;
        SelectedAdapter  = null;
        NewAutoConnect   = true;
        NewApiKey        = string.Empty;
        NewApiSecret     = string.Empty;
        NewPassword      = string.Empty;
        NewHost          = "127.0.0.1";
        NewPort          = 34130;
    }

    /// <summary>
    /// Whitespace-only text counts as empty, so "  " becomes null.
    /// </summary>
    private static string? NullIfEmpty(string? s)
        => string.IsNullOrWhiteSpace(s) ? null : s;

    /// <summary>
    /// Runs the action inline when already on the UI thread; otherwise it blocks until the
    /// dispatcher has run it. With no current Application, the action is not run at all.
    /// </summary>
    private static void Dispatch(Action action)
    {
        if (System.Windows.Application.Current?.Dispatcher.CheckAccess() == true)
            action();
        else
            System.Windows.Application.Current?.Dispatcher.Invoke(action);
    }
}

/*
 * Wraps one connector's configuration and its latest status as a row in the connections list.
 * Text, colour and state flags are all computed from the status state. Replacing Status
 * re-notifies every derived property, so the bindings refresh together.
 */
using Tallatro.Connectors.Abstractions;
using Tallatro.WpfUI.Infrastructure;

namespace Tallatro.Terminal.ViewModels;

public sealed class ConnectorRowViewModel : ObservableObject
{
    private ConnectorStatus _status;

    public ConnectorConfig Config { get; }

    /// <summary>
    /// This is empty except while Connecting, when it asks the user to check that the QUIK terminal
    /// and the QuikSharp Lua script are running.
    /// </summary>
    public string ConnectingHint => _status.State == ConnectionState.Connecting
        ? "Проверьте: запущен ли терминал QUIK и Lua-скрипт QuikSharp"
        : string.Empty;

    public ConnectorStatus Status
    {
        get => _status;
        // There is no equality check, so assigning the same status still raises every
        // notification. A new status-derived property must be added to this list, or its binding
        // goes stale.
        set
        {
            _status = value;
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(StateText));
            OnPropertyChanged(nameof(StateColor));
            OnPropertyChanged(nameof(IsConnected));
            OnPropertyChanged(nameof(IsDisconnected));
            OnPropertyChanged(nameof(IsConnecting));
            OnPropertyChanged(nameof(ConnectingHint));
        }
    }

    /// <summary>
    /// Error appends ErrorMessage. Disconnected, NotConfigured and any other unlisted state fall to
    /// the default text.
    /// </summary>
    public string StateText => _status.State switch
    {
        ConnectionState.Connected    => "Активен",
        ConnectionState.Connecting   => "Подключение...",
        ConnectionState.Reconnecting => "Переподключение...",
        ConnectionState.Error        => "Ошибка: " + _status.ErrorMessage,
        ConnectionState.Disabled     => "Отключён",
        _                            => "Не подключён"
    };

    public string StateColor => _status.State switch
    {
        ConnectionState.Connected    => "#4DB8A0",
        ConnectionState.Connecting   => "#F0A500",
        ConnectionState.Reconnecting => "#F0A500",
        ConnectionState.Error        => "#E05252",
        _                            => "#5A6A80"
    };

    public bool IsConnected    => _status.State == ConnectionState.Connected;
    /// <summary>
    /// Error counts as disconnected. Reconnecting sets none of the three flags.
    /// </summary>
    public bool IsDisconnected => _status.State is ConnectionState.Disconnected or ConnectionState.Disabled or ConnectionState.Error or ConnectionState.NotConfigured;
    public bool IsConnecting   => _status.State == ConnectionState.Connecting;

    /// <summary>
    /// True and false reuse the Connected and Error colours, and null gets the neutral grey.
    /// </summary>
    private static string StepColor(bool? ok) => ok switch
    {
        true  => "#4DB8A0",
        false => "#E05252",
        _     => "#5A6A80",
    };

    public bool IsQuik => Config.Type == ConnectorType.Quik;

    public ConnectorRowViewModel(ConnectorStatus status, ConnectorConfig config)
    {
        _status = status;
        Config = config;
    }
}

public sealed record AdapterOption(int Id, string Name, int AdapterType);

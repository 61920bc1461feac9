using Microsoft.Extensions.Logging;
using Tallatro.Shared.Models;

namespace Tallatro.Connectors.Abstractions;

/// <summary>
/// Общая часть коннекторов: состояние, счётчики и события. Наследник реализует
/// <see cref="ConnectCoreAsync"/> и <see cref="DisconnectCoreAsync"/>.
/// </summary>
public abstract class ConnectorBase : IBrokerConnector
{
    private long _tradesReceived;

    protected ConnectorBase(ConnectorConfig config, ILogger logger)
    {
        Config = config;
        Logger = logger;
    }

    public ConnectorConfig Config { get; private set; }
    protected ILogger Logger { get; }
    public ConnectionState State { get; private set; } = ConnectionState.Disconnected;
    public string? LastError { get; protected set; }
    public DateTimeOffset? ConnectedAt { get; protected set; }
    public long TradesReceived => Interlocked.Read(ref _tradesReceived);

    public event EventHandler<ConnectionState>? StateChanged;
    public event EventHandler<BrokerTrade>? TradeReceived;
    public event EventHandler<BrokerFund>? FundReceived;
    public event EventHandler<BrokerPortfolio>? PortfolioReceived;
    public event EventHandler<BrokerPosition>? PositionReceived;

    public virtual async Task ConnectAsync(CancellationToken ct = default)
    {
        SetState(ConnectionState.Connecting);
        LastError = null;
        try
        {
            await ConnectCoreAsync(ct);
            ConnectedAt = DateTimeOffset.UtcNow;
            SetState(ConnectionState.Connected);
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
            SetState(ConnectionState.Error);
            Logger.LogError(ex, "[{Name}] Ошибка подключения", Config.DisplayName);
        }
    }

    public virtual async Task DisconnectAsync(CancellationToken ct = default)
    {
        await DisconnectCoreAsync(ct);
        ConnectedAt = null;
        SetState(ConnectionState.Disconnected);
    }

    /// <summary>Меняет только конфигурацию; подключение не трогается.</summary>
    public virtual Task ReconfigureAsync(ConnectorConfig config, CancellationToken ct = default)
    {
        Config = config;
        return Task.CompletedTask;
    }

    public virtual ValueTask DisposeAsync() => ValueTask.CompletedTask;

    protected abstract Task ConnectCoreAsync(CancellationToken ct);
    protected abstract Task DisconnectCoreAsync(CancellationToken ct);

    protected void SetState(ConnectionState state)
    {
        State = state;
        StateChanged?.Invoke(this, state);
    }

    protected void PublishTrade(BrokerTrade trade)
    {
        Interlocked.Increment(ref _tradesReceived);
        TradeReceived?.Invoke(this, trade);
    }

    protected void PublishFund(BrokerFund fund) => FundReceived?.Invoke(this, fund);
    protected void PublishPortfolio(BrokerPortfolio portfolio) => PortfolioReceived?.Invoke(this, portfolio);
    protected void PublishPosition(BrokerPosition position) => PositionReceived?.Invoke(this, position);
}

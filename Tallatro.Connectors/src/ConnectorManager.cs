using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Tallatro.Connectors.Abstractions;
using Tallatro.Shared.Models;

namespace Tallatro.Connectors;

/// <summary>
/// Реестр всех коннекторов клиента. Владеет их жизненным циклом и проксирует
/// их события наружу.
/// </summary>
public sealed class ConnectorManager : IConnectorManager, IAsyncDisposable
{
    private readonly IConnectorFactory _factory;
    private readonly ILogger<ConnectorManager> _logger;
    /// <summary>
    /// Keyed by config Id; one connector per Id, and a second registration with the same Id
    /// replaces the entry.
    /// </summary>
    private readonly ConcurrentDictionary<int, IBrokerConnector> _connectors = new();

    /// <summary>Последние снимки фондования, счетов и позиций для синхронизации с сервером.</summary>
    private readonly ConcurrentDictionary<string, BrokerFund> _lastFunds = new();
    /// <summary>
    /// Keyed by "connectorId:accountId", so only the newest snapshot per account is kept.
    /// </summary>
    private readonly ConcurrentDictionary<string, BrokerPortfolio> _lastPortfolios = new();
    /// <summary>
    /// Keyed by the position's own Key; entries are dropped per connector on disconnect, error or
    /// removal.
    /// </summary>
    private readonly ConcurrentDictionary<string, BrokerPosition> _lastPositions = new();

    public event EventHandler<BrokerTrade>? TradeReceived;
    public event EventHandler<ConnectorStatus>? StatusChanged;

    /// <summary>Фондование — для синхронизации с сервером.</summary>
    public event EventHandler<BrokerFund>? FundReceived;

    /// <summary>Свежий снимок счёта — для синхронизации с сервером.</summary>
    public event EventHandler<BrokerPortfolio>? PortfolioReceived;

    /// <summary>Изменение позиции — для синхронизации с сервером.</summary>
    public event EventHandler<BrokerPosition>? PositionReceived;

    /// <summary>
    /// Ordered by Id so callers see a stable order regardless of dictionary enumeration.
    /// </summary>
    public IReadOnlyList<ConnectorStatus> Statuses =>
        _connectors.Values.Select(BuildStatus).OrderBy(s => s.ConnectorId).ToList();

    public IReadOnlyList<BrokerFund> GetLastFunds() => _lastFunds.Values.ToList();

    public IReadOnlyList<BrokerPortfolio> GetLastPortfolios() => _lastPortfolios.Values.ToList();

    public IReadOnlyList<BrokerPosition> GetLastPositions() => _lastPositions.Values.ToList();

    /// <summary>Конфигурация коннектора по его Id или null, если такого нет.</summary>
    public ConnectorConfig? GetConfig(int connectorId) =>
        _connectors.TryGetValue(connectorId, out var connector) ? connector.Config : null;

    public ConnectorManager(IConnectorFactory factory, ILogger<ConnectorManager> logger)
    {
        _factory = factory;
        _logger = logger;
    }

    public async Task InitializeAsync(IEnumerable<ConnectorConfig> configs, CancellationToken ct = default)
    {
        var autoConnect = new List<ConnectorConfig>();

        foreach (var config in configs)
        {
            // All configs are registered first, so connectors without AutoConnect still appear in
            // Statuses. An older connector with the same Id is removed, so it stops raising events.
            await RemoveAsync(config.Id, ct);
            CreateAndRegister(config);
            if (config.AutoConnect) autoConnect.Add(config);
        }

        // Подключаемся параллельно
        await Task.WhenAll(autoConnect.Select(c => ConnectAsync(c.Id, ct)));

        _logger.LogInformation(
            "ConnectorManager инициализирован: {Total} коннекторов, {Auto} AutoConnect",
            _connectors.Count, autoConnect.Count);
    }

    public async Task AddOrUpdateAsync(ConnectorConfig config, CancellationToken ct = default)
    {
        // Если коннектор с таким Id уже есть — переконфигурируем его, а не пересоздаём.
        if (_connectors.TryGetValue(config.Id, out var existing))
        {
            // The existing instance keeps its subscriptions and counters; only its config changes.
            // AutoConnect is not applied on this path.
            await existing.ReconfigureAsync(config, ct);
            RaiseStatusChanged(existing);
            return;
        }

        var created = CreateAndRegister(config);
        // A connect failure propagates to the caller, but the connector stays registered.
        if (config.AutoConnect) await created.ConnectAsync(ct);
    }

    public async Task RemoveAsync(int connectorId, CancellationToken ct = default)
    {
        // Removal from the registry comes first, so concurrent Connect or Disconnect calls for
        // this Id become no-ops.
        if (!_connectors.TryRemove(connectorId, out var connector)) return;
        // Unsubscribing before disconnecting stops the Disconnected state event from reaching
        // callers for a connector that is already gone.
        Unsubscribe(connector);
        RemovePositionsOf(connectorId);   // позиции удалённого коннектора больше не актуальны
        await connector.DisconnectAsync(ct);
        await connector.DisposeAsync();
    }

    public async Task ConnectAsync(int connectorId, CancellationToken ct = default)
    {
        if (!_connectors.TryGetValue(connectorId, out var connector)) return;
        await connector.ConnectAsync(ct);
    }

    public async Task DisconnectAsync(int connectorId, CancellationToken ct = default)
    {
        if (!_connectors.TryGetValue(connectorId, out var connector)) return;
        await connector.DisconnectAsync(ct);
    }

    // ── Внутренние хелперы ────────────────────────────────────────────────────

    /// <summary>Создаёт коннектор указанного типа, подписывается на события и регистрирует в реестре.</summary>
    private IBrokerConnector CreateAndRegister(ConnectorConfig config)
    {
        var connector = _factory.Create(config);
        Subscribe(connector);
        // Indexer assignment overwrites an older connector with the same Id without unsubscribing
        // or disposing it.
        _connectors[config.Id] = connector;
        _logger.LogInformation("Коннектор [{Name}] ({Type}) зарегистрирован",
            config.DisplayName, config.Type);
        return connector;
    }

    private void Subscribe(IBrokerConnector c)
    {
        c.TradeReceived += OnTradeReceived;
        c.StateChanged += OnStateChanged;
        c.FundReceived += OnFundReceived;
        c.PortfolioReceived += OnPortfolioReceived;
        c.PositionReceived += OnPositionReceived;
    }

    private void Unsubscribe(IBrokerConnector c)
    {
        c.TradeReceived -= OnTradeReceived;
        c.StateChanged -= OnStateChanged;
        c.FundReceived -= OnFundReceived;
        c.PortfolioReceived -= OnPortfolioReceived;
        c.PositionReceived -= OnPositionReceived;
    }

    private void OnTradeReceived(object? sender, BrokerTrade trade)
        => TradeReceived?.Invoke(this, trade);

    private void OnFundReceived(object? sender, BrokerFund fund)
    {
        // One fund entry per connector, account, tag, currency and limit kind; e.g.
        // "3:ACC1:EQTV:SUR:0".
        _lastFunds[$"{fund.ConnectorId}:{fund.AccountId}:{fund.Tag}:{fund.CurrCode}:{fund.LimitKind}"] = fund;
        FundReceived?.Invoke(this, fund);
    }

    private void OnPortfolioReceived(object? sender, BrokerPortfolio portfolio)
    {
        _lastPortfolios[$"{portfolio.ConnectorId}:{portfolio.AccountId}"] = portfolio;
        PortfolioReceived?.Invoke(this, portfolio);
    }

    private void OnPositionReceived(object? sender, BrokerPosition position)
    {
        _lastPositions[position.Key] = position;
        PositionReceived?.Invoke(this, position);
    }

    private void OnStateChanged(object? sender, ConnectionState state)
    {
        // Events from senders that are not connectors are ignored.
        if (sender is IBrokerConnector c)
        {
            // Подключения больше нет — позиции стали неактуальны.
            if (state is ConnectionState.Disconnected or ConnectionState.Error)
                RemovePositionsOf(c.Config.Id);

            RaiseStatusChanged(c);
        }
    }

    private void RemovePositionsOf(int connectorId)
    {
        // Keys are copied first so removal during the scan does not depend on live enumeration.
        foreach (var key in _lastPositions.Keys.ToList())
        {
            // Reads the value again because another thread may already have removed or replaced
            // it.
            if (_lastPositions.TryGetValue(key, out var pos) && pos.ConnectorId == connectorId)
                _lastPositions.TryRemove(key, out _);
        }
    }

    /// <summary>
    /// Шлёт наружу <see cref="StatusChanged"/>. Сигнал уходит не только при смене состояния в
    /// <see cref="OnStateChanged"/>, но и при изменении конфигурации через
    /// <see cref="AddOrUpdateAsync"/>: состояние коннектора при этом могло не измениться,
    /// однако в <see cref="Statuses"/> могли измениться его параметры (например,
    /// <c>DisplayName</c>).
    /// </summary>
    private void RaiseStatusChanged(IBrokerConnector connector) =>
        StatusChanged?.Invoke(this, BuildStatus(connector));

    private static ConnectorStatus BuildStatus(IBrokerConnector c) => new()
    {
        ConnectorId = c.Config.Id,
        DisplayName = c.Config.DisplayName,
        Type = c.Config.Type,
        State = c.State,
        ErrorMessage = c.LastError,
        ConnectedAt = c.ConnectedAt,
        TradesReceived = c.TradesReceived,
    };

    public async ValueTask DisposeAsync()
    {
        // All connectors shut down in parallel; one failing disconnect faults the whole wait and
        // Clear is skipped.
        await Task.WhenAll(_connectors.Values.Select(async c =>
        {
            Unsubscribe(c);
            await c.DisconnectAsync();
            await c.DisposeAsync();
        }));
        _connectors.Clear();
    }
}

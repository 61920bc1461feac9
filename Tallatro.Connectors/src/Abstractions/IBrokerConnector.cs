using Tallatro.Shared.Models;

namespace Tallatro.Connectors.Abstractions;

/// <summary>Подключение к одному брокеру или бирже.</summary>
public interface IBrokerConnector : IAsyncDisposable
{
    ConnectorConfig Config { get; }
    ConnectionState State { get; }
    string? LastError { get; }
    DateTimeOffset? ConnectedAt { get; }
    long TradesReceived { get; }

    event EventHandler<ConnectionState>? StateChanged;
    event EventHandler<BrokerTrade>? TradeReceived;
    event EventHandler<BrokerFund>? FundReceived;
    event EventHandler<BrokerPortfolio>? PortfolioReceived;
    event EventHandler<BrokerPosition>? PositionReceived;

    Task ConnectAsync(CancellationToken ct = default);
    Task DisconnectAsync(CancellationToken ct = default);
    Task ReconfigureAsync(ConnectorConfig config, CancellationToken ct = default);
}

public interface IConnectorFactory
{
    IBrokerConnector Create(ConnectorConfig config);
}

/// <summary>Реестр коннекторов клиента и их события.</summary>
public interface IConnectorManager
{
    event EventHandler<BrokerTrade>? TradeReceived;
    event EventHandler<ConnectorStatus>? StatusChanged;
    event EventHandler<BrokerFund>? FundReceived;
    event EventHandler<BrokerPortfolio>? PortfolioReceived;
    event EventHandler<BrokerPosition>? PositionReceived;

    IReadOnlyList<ConnectorStatus> Statuses { get; }
    IReadOnlyList<BrokerFund> GetLastFunds();
    IReadOnlyList<BrokerPortfolio> GetLastPortfolios();
    IReadOnlyList<BrokerPosition> GetLastPositions();
    ConnectorConfig? GetConfig(int connectorId);

    Task InitializeAsync(IEnumerable<ConnectorConfig> configs, CancellationToken ct = default);
    Task AddOrUpdateAsync(ConnectorConfig config, CancellationToken ct = default);
    Task RemoveAsync(int connectorId, CancellationToken ct = default);
    Task ConnectAsync(int connectorId, CancellationToken ct = default);
    Task DisconnectAsync(int connectorId, CancellationToken ct = default);
}

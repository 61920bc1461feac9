/*
 * Builds a new broker connector for a config according to its Type and gives each one a logger
 * typed to its own class. No instance is cached, so each call returns a fresh connector.
 */
using Microsoft.Extensions.Logging;
using Tallatro.Connectors.Abstractions;
using Tallatro.Connectors.Binance;
using Tallatro.Connectors.Quik;

namespace Tallatro.Connectors;

/// <summary>Создаёт экземпляры коннекторов по типу из <see cref="ConnectorConfig"/>.</summary>
public sealed class ConnectorFactory : IConnectorFactory
{
    public IReadOnlyList<ConnectorType> SupportedTypes { get; } =
        [ConnectorType.Quik, ConnectorType.Binance];

    private readonly ILoggerFactory _loggerFactory;

    public ConnectorFactory(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    /// <summary>
    /// Any type other than Quik or Binance throws NotSupportedException with SupportedTypes in its
    /// message, so that list has to match these switch arms.
    /// </summary>
    public IBrokerConnector Create(ConnectorConfig config) => config.Type switch
    {
        ConnectorType.Quik => new QuikBrokerConnector(config, _loggerFactory.CreateLogger<QuikBrokerConnector>()),
        ConnectorType.Binance => new BinanceBrokerConnector(config, _loggerFactory.CreateLogger<BinanceBrokerConnector>()),
        _ => throw new NotSupportedException(
            $"Тип коннектора {config.Type} не поддерживается. " +
            $"Поддерживаемые: {string.Join(", ", SupportedTypes)}"),
    };
}

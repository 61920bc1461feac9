// Replacement for the unserved QuikSharp library: only the members QuikBrokerConnector uses,
// talking to QUIK (or stubs/QuikStandIn) over TCP with JSON lines.
using System.Text.Json;
using QuikSharp.DataStructures;
using QuikSharp.DataStructures.Transaction;

namespace QuikSharp;

/// <summary>Хранилище из сигнатуры конструктора <see cref="Quik"/>; здесь ничего не хранит.</summary>
public sealed class InMemoryStorage { }

/// <summary>Клиент QUIK на host:port.</summary>
public sealed class Quik
{
    private readonly QuikConnection _connection;

    public Quik(int port, InMemoryStorage storage, string host)
    {
        Events = new QuikEvents();
        _connection = new QuikConnection(host, port, Events.Raise);
        Service = new ServiceFunctions(_connection);
        Trading = new TradingFunctions(_connection);
        Class = new ClassFunctions(_connection);
    }

    public ServiceFunctions Service { get; }
    public TradingFunctions Trading { get; }
    public ClassFunctions Class { get; }
    public QuikEvents Events { get; }

    public void StopService() => _connection.Dispose();
}

public sealed class ServiceFunctions(QuikConnection connection)
{
    /// <summary>Подключён ли терминал QUIK к серверу брокера.</summary>
    public async Task<bool> IsConnected() => await connection.CallAsync<bool?>("isConnected") ?? false;
}

public sealed class ClassFunctions(QuikConnection connection)
{
    /// <summary>Класс бумаги из перечня классов через запятую.</summary>
    public Task<string?> GetSecurityClass(string classesList, string secCode) =>
        connection.CallAsync<string>("getSecurityClass", secCode, classesList);
}

public sealed class TradingFunctions(QuikConnection connection)
{
    public Task<List<MoneyLimitEx>?> GetMoneyLimits() => connection.CallAsync<List<MoneyLimitEx>>("getMoneyLimits");

    public Task<PortfolioInfoEx?> GetPortfolioInfoEx(string firmId, string clientCode, int limitKind) =>
        connection.CallAsync<PortfolioInfoEx>("getPortfolioInfoEx", firmId, clientCode, limitKind.ToString());

    public Task<List<DepoLimitEx>?> GetDepoLimits() => connection.CallAsync<List<DepoLimitEx>>("getDepoLimits");

    public Task<List<FuturesClientHolding>?> GetFuturesClientHoldings() =>
        connection.CallAsync<List<FuturesClientHolding>>("getFuturesClientHoldings");

    public async Task<ParamTable?> GetParamEx(string classCode, string secCode, string paramName) =>
        await connection.CallAsync<string>("getParamEx", classCode, secCode, paramName) is { } value
            ? new ParamTable { ParamValue = value }
            : null;

    public Task<List<Trade>?> GetTrades() => connection.CallAsync<List<Trade>>("getTrades");
}

public sealed class QuikEvents
{
    /// <summary>
    /// QuikSharp's QuikEvents also has events such as OnOrder, OnTransReply and OnConnected, which
    /// this stub lacks, so only trades and money limits ever reach subscribers here.
    /// </summary>
    public event Action<Trade>? OnTrade;
    public event Action<MoneyLimitEx>? OnMoneyLimit;

    internal void Raise(string name, System.Text.Json.Nodes.JsonNode? data)
    {
        switch (name)
        {
            case "OnTrade" when data.Deserialize<Trade>(QuikConnection.Json) is { } trade: OnTrade?.Invoke(trade); break;
            case "OnMoneyLimit" when data.Deserialize<MoneyLimitEx>(QuikConnection.Json) is { } limit: OnMoneyLimit?.Invoke(limit); break;
        }
    }
}

/*
 * Runs the QUIK connector end to end against an in-process QuikStandInServer that serves a JSON
 * data file. Each test gets its own copy of that file. It also checks the commission calculator
 * and the manager's refusal of an unsupported connector type. The first test reads the initial
 * snapshot of funds, portfolios, positions and trades, then pushes live trade events. After that
 * it rewrites the data file so the monitor publishes a vanished position. ConnectorServices builds
 * the provider as the app registers it and polls conditions against a deadline, because connector
 * events arrive asynchronously.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using QuikStandIn;
using Tallatro.Connectors;
using Tallatro.Connectors.Abstractions;
using Tallatro.Connectors.Quik;
using Tallatro.Shared.Models;
using Xunit;

namespace Tallatro.Tests;

public class QuikConnectorTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temp folder and data
    /// copy; the first test rewrites its copy.
    /// </summary>
    private readonly string _dataFile = Path.Combine(Directory.CreateTempSubdirectory("quik").FullName, "quik-data.json");
    private QuikStandInServer _quik = null!;
    private readonly ServiceProvider _sp = ConnectorServices.Build();
    private IConnectorManager Manager => _sp.GetRequiredService<IConnectorManager>();

    public Task InitializeAsync()
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "quik-data.json"), _dataFile);
        // Port 0 lets the server take a free port, read back later through _quik.Port.
        _quik = new QuikStandInServer(_dataFile, 0);
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        // The connectors are disposed before the server they are connected to.
        await _sp.DisposeAsync();
        await _quik.DisposeAsync();
    }

    [Fact]
    public async Task Connects_PublishesSnapshot_TradesOnceWithCommission_LiveTrade_VanishedPosition()
    {
        // Events may be raised off the test's thread, so concurrent queues collect them.
        var trades = new ConcurrentQueue<BrokerTrade>();
        var positions = new ConcurrentQueue<BrokerPosition>();
        var funds = new ConcurrentQueue<BrokerFund>();
        Manager.TradeReceived += (_, t) => trades.Enqueue(t);
        Manager.PositionReceived += (_, p) => positions.Enqueue(p);
        Manager.FundReceived += (_, f) => funds.Enqueue(f);

        // AutoConnect makes InitializeAsync start the connection by itself; no ConnectAsync call
        // follows.
        await Manager.InitializeAsync([new ConnectorConfig
        {
            Id = 1, DisplayName = "QUIK", Type = ConnectorType.Quik, Port = _quik.Port, AutoConnect = true,
        }]);
        // The two trades in the seed data show that the first snapshot has been delivered.
        await ConnectorServices.Until(() => trades.Count == 2);

        Assert.Equal(ConnectionState.Connected, Assert.Single(Manager.Statuses).State);
        var fund = Assert.Single(funds);
        Assert.Equal(("10001", 150000m, 140000m), (fund.AccountId, fund.CurrentBalance, fund.Available));
        var portfolio = Assert.Single(Manager.GetLastPortfolios());
        Assert.Equal(("10001", 100000.50m, 152500.75m, 2500.25m),
            (portfolio.AccountId, portfolio.InAssets, portfolio.CurrentAssets, portfolio.ProfitLoss));

        var last = Manager.GetLastPositions().ToDictionary(p => p.Ticker);
        // The larger of the two SBER depo rows; class from GetSecurityClass.
        Assert.Equal(("TQBR", 100m, 250.5m, 260.1m, 255m),
            (last["SBER"].Market, last["SBER"].Quantity, last["SBER"].AveragePrice, last["SBER"].LastPrice, last["SBER"].PrevClose));
        // The futures account maps to its client; point value is STEPPRICE / SEC_PRICE_STEP.
        Assert.Equal(("10001", 2m, 1350m, 70.9m),
            (last["BRN6"].AccountId, last["BRN6"].Quantity, last["BRN6"].PointValue, last["BRN6"].PrevClose));

        var byTicker = trades.ToDictionary(t => t.Ticker);
        // The commission 7.725 is 25000 × 0.000309, the same taker rate that gives 30.9 on 100 000
        // in the commission test.
        Assert.Equal((TradeDirection.Buy, 250m, 7.725m, false),
            (byTicker["SBER"].Direction, byTicker["SBER"].Price, byTicker["SBER"].Commission, byTicker["SBER"].IsMaker));
        // The reported price, not value over quantity; exchange (Moscow) time as UTC.
        Assert.Equal(("10001", TradeDirection.Sell, 70.5m, 0.20m, true, new DateTime(2026, 12, 11, 8, 0, 5, DateTimeKind.Utc)),
            (byTicker["BRN6"].AccountId, byTicker["BRN6"].Direction, byTicker["BRN6"].Price, byTicker["BRN6"].Commission,
             byTicker["BRN6"].IsMaker, byTicker["BRN6"].Time));

        // A replayed trade is dropped, a new one arrives.
        await _quik.PushAsync("""{"event":"OnTrade","data":{"TradeNum":1001,"SecCode":"SBER","ClassCode":"TQBR","ClientCode":"10001","Quantity":100,"Value":25000,"Flags":64}}""");
        // Trade 1003 is new and is published; 1001 above repeats a snapshot trade number and is
        // dropped, so the count stops at three.
        await _quik.PushAsync("""{"event":"OnTrade","data":{"TradeNum":1003,"SecCode":"GAZP","ClassCode":"TQBR","ClientCode":"10001","Price":150,"Quantity":10,"Value":1500,"Flags":4,"QuikDateTime":{"Year":2026,"Month":12,"Day":11,"Hour":12,"Min":0,"Sec":0}}}""");
        await ConnectorServices.Until(() => trades.Count == 3);
        Assert.Equal(["SBER", "BRN6", "GAZP"], trades.Select(t => t.Ticker));
        Assert.Equal((150m, TradeDirection.Sell), (trades.Last().Price, trades.Last().Direction));
        // TradesReceived counts published trades only, so the dropped replay is not counted.
        Assert.Equal(3, Manager.Statuses[0].TradesReceived);

        // SBER leaves the data: the monitor's next snapshot publishes it with zero quantity.
        var data = JsonNode.Parse(File.ReadAllText(_dataFile), documentOptions: new() { CommentHandling = JsonCommentHandling.Skip })!;
        data["getDepoLimits"] = new JsonArray();
        // Writing a side file and moving it over the data replaces it in one step, so the server
        // does not catch a half-written file.
        File.WriteAllText(_dataFile + ".tmp", data.ToJsonString());
        File.Move(_dataFile + ".tmp", _dataFile, overwrite: true);
        // 15 seconds instead of the default 10 leaves room for the monitor's next pass over the
        // file.
        await ConnectorServices.Until(() => positions.Any(p => p.Ticker == "SBER" && p.Quantity == 0), 15);
        // The zero-quantity row keeps the account it had before.
        Assert.Equal("10001", positions.Last(p => p.Ticker == "SBER").AccountId);
    }

    [Fact]
    public async Task NoQuikListening_EndsInErrorWithMessage()
    {
        // Binding port 0 and stopping again gives a port with nothing listening on it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        await Manager.AddOrUpdateAsync(new ConnectorConfig { Id = 2, DisplayName = "QUIK", Type = ConnectorType.Quik, Port = port });
        // A token cancelled before the connect starts leaves the connector free for the next attempt.
        var states = new ConcurrentQueue<ConnectionState>();
        Manager.StatusChanged += (_, s) => states.Enqueue(s.State);
        // The already-cancelled token ends this attempt in Disconnected rather than Error.
        await Manager.ConnectAsync(2, new CancellationToken(true));
        await ConnectorServices.Until(() => states.Contains(ConnectionState.Disconnected));
        await Manager.ConnectAsync(2);
        // Statuses[0] is this connector, the only one in this provider.
        await ConnectorServices.Until(() => Manager.Statuses[0].State == ConnectionState.Error);

        Assert.False(string.IsNullOrWhiteSpace(Manager.Statuses[0].ErrorMessage));
    }
}

public class ConnectorFactoryAndCommissionTests
{
    [Fact]
    public async Task Manager_RefusesUnsupportedType_WithFactoryMessage()
    {
        await using var sp = ConnectorServices.Build();

        // AddOrUpdateAsync throws for a type the factory cannot build, and the message names that
        // type and the supported ones.
        var ex = await Assert.ThrowsAsync<NotSupportedException>(() => sp.GetRequiredService<IConnectorManager>()
            .AddOrUpdateAsync(new ConnectorConfig { Id = 3, Type = ConnectorType.TallatroReal }));

        Assert.Contains("TallatroReal", ex.Message);
        Assert.Contains("Quik, Binance", ex.Message);
    }

    [Fact]
    public void MoexCommission_EquityFuturesFloorAndQuikOverride()
    {
        // Taker and maker flag values as the calculator takes them.
        const long taker = 64, maker = 0;
        // On TQBR a taker pays 0.000309 of value (30.9 on 100 000) and a maker 0.000009 (0.9); 100
        // at the maker rate is 0.0009, which is raised to the 0.01 floor.
        Assert.Equal(30.9m, MoexCommissionCalculator.Calculate("TQBR", "SBER", 100_000m, 10, taker, 0m));
        Assert.Equal(0.9m, MoexCommissionCalculator.Calculate("TQBR", "SBER", 100_000m, 10, maker, 0m));
        Assert.Equal(0.01m, MoexCommissionCalculator.Calculate("TQBR", "SBER", 100m, 1, maker, 0m));

        // Futures rates depend on the ticker; an unknown one such as XYZ6 gets 0.000132, the same
        // as BRN6.
        Assert.Equal(0.000132m, MoexCommissionCalculator.GetFuturesRate("BRN6"));
        Assert.Equal(0.000066m, MoexCommissionCalculator.GetFuturesRate("RIH6"));
        Assert.Equal(0.0000462m, MoexCommissionCalculator.GetFuturesRate("SiH6"));
        Assert.Equal(0.000165m, MoexCommissionCalculator.GetFuturesRate("RFU6"));
        Assert.Equal(0.000198m, MoexCommissionCalculator.GetFuturesRate("SRH6"));
        Assert.Equal(0.000132m, MoexCommissionCalculator.GetFuturesRate("XYZ6"));

        // Taker exchange part 50 × 0.000132 floors to 0.01, plus 0.10 per contract; maker pays the broker part only.
        Assert.Equal(0.11m, MoexCommissionCalculator.Calculate("SPBFUT", "BRN6", 50m, 1, taker, 0m));
        // A maker pays 0.10 per contract whatever the value, so 3 contracts give 0.30.
        Assert.Equal(0.30m, MoexCommissionCalculator.Calculate("SPBFUT", "BRN6", 100_000m, 3, maker, 0m));

        // A non-zero commission passed in is returned as is, in place of the computed one.
        Assert.Equal(5m, MoexCommissionCalculator.Calculate("SPBFUT", "BRN6", 100_000m, 3, taker, 5m));
        // CETS currency trades come out at zero.
        Assert.Equal(0m, MoexCommissionCalculator.Calculate("CETS", "USD000UTSTOM", 100_000m, 1, taker, 0m));
    }
}

/// <summary>The connectors' services as App registers them.</summary>
internal static class ConnectorServices
{
    public static ServiceProvider Build() =>
        new ServiceCollection().AddTallatroConnectors().BuildServiceProvider();

    /// <summary>
    /// Polls every 50 ms until the condition holds and throws TimeoutException once the deadline
    /// has passed; the condition is checked before the deadline in each pass, so a success near the
    /// end still counts.
    /// </summary>
    public static async Task Until(Func<bool> condition, int seconds = 10)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("Условие не выполнено вовремя");
            await Task.Delay(50);
        }
    }
}

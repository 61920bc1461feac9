/*
 * Checks the terminal's profit and loss logic. It covers FIFO legs that realise profit against an
 * average entry price, and position P&L with fallbacks for missing prices and point values. It
 * also covers result rows and account totals, trade rows built from broker trades, and the global
 * client and text filter. Each test builds its inputs by hand, mostly through the Trade helper,
 * and asserts numbers traced from them.
 */
using Tallatro.Connectors.Abstractions;
using Tallatro.Terminal.Models;
using Tallatro.Terminal.Trading;
using Tallatro.Terminal.ViewModels;
using Xunit;

namespace Tallatro.Tests;

public class TerminalTests
{
    /// <summary>
    /// Value is price times quantity, so every trade stays consistent; ticker and account are
    /// fixed.
    /// </summary>
    private static BrokerTrade Trade(TradeDirection dir, decimal price, decimal qty, decimal commission = 0m) =>
        new() { Ticker = "SBER", AccountId = "A1", Direction = dir, Price = price, Quantity = qty,
                Value = price * qty, Commission = commission };

    [Fact]
    public void FifoLeg_ClosesLongAtAverage_AndKeepsCommissionApart()
    {
        var leg = new FifoLeg();
        leg.Apply(Trade(TradeDirection.Buy, 100, 10, 1));
        leg.Apply(Trade(TradeDirection.Buy, 110, 10, 1));
        leg.Apply(Trade(TradeDirection.Sell, 120, 5, 1));
        Assert.Equal(75m, leg.RealizedPnL);          // (120 - 105) * 5
        Assert.Equal(15m, leg.CurrentQty);
        // Commission sums 1 + 1 + 1 and stays out of RealizedPnL.
        Assert.Equal(3m, leg.Commission);

        leg.Apply(Trade(TradeDirection.Sell, 100, 15));
        Assert.Equal(0m, leg.RealizedPnL);           // + (100 - 105) * 15
        Assert.Equal(0m, leg.CurrentQty);
    }

    [Fact]
    public void FifoLeg_ClosesShort_AndFlipsThroughZero()
    {
        var shortLeg = new FifoLeg();
        shortLeg.Apply(Trade(TradeDirection.Sell, 100, 10));
        shortLeg.Apply(Trade(TradeDirection.Buy, 95, 4));
        // Short 10 at 100, buy 4 at 95: (100 - 95) × 4 = 20, leaving short 6.
        Assert.Equal(20m, shortLeg.RealizedPnL);
        Assert.Equal(-6m, shortLeg.CurrentQty);

        // Long 3 at 100, sell 5 at 110: closes 3, opens short 2 at 110.
        var flip = new FifoLeg();
        flip.Apply(Trade(TradeDirection.Buy, 100, 3));
        flip.Apply(Trade(TradeDirection.Sell, 110, 5));
        // (110 - 100) × 3 = 30; buying 2 at 100 then closes the short opened at 110 for another
        // 20, total 50.
        Assert.Equal(30m, flip.RealizedPnL);
        Assert.Equal(-2m, flip.CurrentQty);
        flip.Apply(Trade(TradeDirection.Buy, 100, 2));
        Assert.Equal(50m, flip.RealizedPnL);
        Assert.Equal(0m, flip.CurrentQty);

        // And back: short 2 at 100, buy 5 at 90 opens long 3 at 90.
        var back = new FifoLeg();
        back.Apply(Trade(TradeDirection.Sell, 100, 2));
        back.Apply(Trade(TradeDirection.Buy, 90, 5));
        back.Apply(Trade(TradeDirection.Sell, 95, 3));
        // Closing the short gives (100 - 90) × 2 = 20, then closing the new long gives (95 - 90) ×
        // 3 = 15.
        Assert.Equal(20m + 15m, back.RealizedPnL);
        Assert.Equal(0m, back.CurrentQty);
    }

    [Fact]
    public void PnlMath_UnrealizedAndDaily_WithFallbacks()
    {
        var pos = new BrokerPosition { Quantity = -3, AveragePrice = 100, LastPrice = 105, PointValue = 0 };
        Assert.Equal(-15m, PnlMath.Unrealized(pos));                   // point value 0 counts as 1
        Assert.Equal(0m, PnlMath.Unrealized(new BrokerPosition { Quantity = 5, AveragePrice = 100 })); // no last price
        // Zero quantity gives zero, whatever the prices.
        Assert.Equal(0m, PnlMath.Unrealized(new BrokerPosition { AveragePrice = 100, LastPrice = 120 }));

        var daily = new BrokerPosition { Quantity = 10, AveragePrice = 48, LastPrice = 52, PrevClose = 50, PointValue = 2 };
        // (52 - 50) × 10 × 2 = 40.
        Assert.Equal(40m, PnlMath.DailyUnrealized(daily));
        daily.PrevClose = 0;                                          // falls back to the average
        // (52 - 48) × 10 × 2 = 80.
        Assert.Equal(80m, PnlMath.DailyUnrealized(daily));
        daily.PrevClose = 50; daily.LastPrice = 0;                    // last falls back to the average
        // (48 - 50) × 10 × 2 = -40.
        Assert.Equal(-40m, PnlMath.DailyUnrealized(daily));
        daily.Quantity = 0;
        Assert.Equal(0m, PnlMath.DailyUnrealized(daily));
    }

    [Fact]
    public void ResultItem_NetPnL_FromTradesCommissionAndUnrealized()
    {
        var item = new ResultItem { Ticker = "SBER" };
        item.ApplyFifo(Trade(TradeDirection.Buy, 100, 10));
        item.ApplyFifo(Trade(TradeDirection.Sell, 115, 10));
        item.TotalCommission = 12;
        item.UnrealizedPnL = -20;

        // (115 - 100) × 10 = 150, and net 150 - 12 - 20 = 118, shown with a plus sign.
        Assert.Equal(150m, item.RealizedPnL);
        Assert.Equal(118m, item.NetPnL);
        Assert.Equal("+118", item.NetPnLDisplay);
        Assert.Equal(Pnl.Positive, item.NetPnLColor);
    }

    [Fact]
    public void AccountResultGroup_TotalsSumItsItems()
    {
        var a = new ResultItem { TradeCount = 2, TotalVolume = 1000, TotalCommission = 5 };
        a.ApplyFifo(Trade(TradeDirection.Buy, 10, 10));
        a.ApplyFifo(Trade(TradeDirection.Sell, 12, 10));
        var b = new ResultItem { TradeCount = 1, TotalVolume = 500, UnrealizedPnL = -30 };
        var group = new AccountResultGroup { AccountId = "A1", Items = { a, b } };

        group.RecalcTotals();
        Assert.Equal(3, group.TotalTrades);
        Assert.Equal(1500m, group.TotalVolume);
        Assert.Equal(5m, group.TotalCommission);
        // Only a realises anything: (12 - 10) × 10 = 20; net 20 - 5 - 30 = -15.
        Assert.Equal(20m, group.TotalRealizedPnL);
        Assert.Equal(-30m, group.TotalUnrealizedPnL);
        Assert.Equal(-15m, group.TotalNetPnL);
        Assert.Equal(Pnl.Negative, group.TotalNetPnLColor);
    }

    [Fact]
    public void PositionItem_UnrealizedFollowsPriceQuantityAndPointValue()
    {
        var p = new PositionItem { AveragePrice = 100, Quantity = -2, PointValue = 10 };
        Assert.Equal(0m, p.UnrealizedPnL);              // no current price yet
        p.CurrentPrice = 105;
        // (105 - 100) × -2 × 10 = -100; the total adds the realised 50.
        Assert.Equal(-100m, p.UnrealizedPnL);
        p.RealizedPnL = 50;
        Assert.Equal(-50m, p.TotalPnL);
        p.PointValue = 0;                               // replaced by 1
        // (105 - 100) × -2 × 1 = -10.
        Assert.Equal(-10m, p.UnrealizedPnL);
        Assert.Equal("Short", p.Direction);
    }

    [Fact]
    public void TradeItem_FromBrokerTrade_MapsRowAndNotifiesShortName()
    {
        var item = TradeItem.FromBrokerTrade(new BrokerTrade
        {
            Ticker = "GAZP", AccountId = "A2", Direction = TradeDirection.Sell, Price = 150, Quantity = 3,
            Value = 450, Commission = 0.5m, IsMaker = true, ConnectorName = "QUIK",
        });
        // Sell maps to IsBuy false.
        Assert.Equal(("GAZP", "A2", false, true, 450m), (item.Ticker, item.AccountId, item.IsBuy, item.IsMaker, item.Value));
        Assert.Equal("QUIK", item.ConnectorName);
        Assert.False(item.HasShortName);

        var changed = new List<string?>();
        item.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        item.ShortName = "Газпром";
        // Setting ShortName also notifies the dependent HasShortName, in this order.
        Assert.Equal(["ShortName", "HasShortName"], changed);
        Assert.True(item.HasShortName);
    }

    [Fact]
    public void GlobalFilter_MatchesClientAndText_RaisesFilterChanged()
    {
        var filter = new GlobalFilterViewModel();
        var raised = 0;
        filter.FilterChanged += (_, _) => raised++;
        filter.AddClientCode("A1");
        filter.AddClientCode("A1");
        filter.AddClientCode("");
        // The duplicate and the blank code are ignored, and AllClients comes before added codes.
        Assert.Equal([GlobalFilterViewModel.AllClients, "A1"], filter.ClientCodes);

        Assert.True(filter.MatchesClient("B7"));        // nothing chosen: all clients
        filter.SelectedClientCode = "A1";
        // Client codes compare without regard to case.
        Assert.True(filter.MatchesClient("a1"));
        // Once a client is chosen, rows of other clients fail whatever the text.
        Assert.False(filter.Matches("SBER", "B7", "Сбербанк"));

        filter.SearchText = "сбер";
        // Search matches the short name without regard to case.
        Assert.True(filter.Matches("SBER", "A1", "Сбербанк"));   // by short name
        Assert.False(filter.Matches("GAZP", "A1", "Газпром"));
        filter.SearchText = " sb ";
        // Search text is trimmed and matches part of the ticker.
        Assert.True(filter.Matches("SBERP", "A1", ""));          // by ticker
        // Three raises: choosing a client and the two search texts; adding codes raises nothing.
        Assert.Equal(3, raised);
    }
}

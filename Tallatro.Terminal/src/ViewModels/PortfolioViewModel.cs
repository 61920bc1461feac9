/*
 * Keeps a per-account portfolio view in step with live broker events. Position, portfolio and
 * trade events from the connector manager are each dispatched to an Apply method that updates one
 * private store, and every Apply call ends by rebuilding the whole Groups collection in
 * RefreshView. Positions feed the row table and the unrealized cache, portfolios feed asset
 * snapshots, and trades feed per-ticker FIFO legs that are used only for account P&L. At start,
 * InitAsync loads short names before replaying the last known portfolios and positions, so
 * replayed rows can resolve their names; trades are not replayed there.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Tallatro.Connectors.Abstractions;
using Tallatro.Client.Api;
using Tallatro.Shared.Models;
using Tallatro.Terminal.Models;
using Tallatro.Terminal.Trading;
using Tallatro.WpfUI.Infrastructure;

namespace Tallatro.Terminal.ViewModels;

/// <summary>
/// Bindable card for one account; each setter also raises change notifications for the display
/// properties derived from it, so bindings on AccountMeta and the formatted strings refresh without
/// setters of their own.
/// </summary>
public sealed class AccountCardItem : ObservableObject
{
    private decimal _inAssets;
    private decimal _currentAssets;
    private decimal _profitLoss;

    public string AccountId { get; init; } = string.Empty;
    public string ConnectorName { get => _connectorName; set { _connectorName = value; OnPropertyChanged(); OnPropertyChanged(nameof(AccountMeta)); } }
    public string ClientCode { get => _clientCode; set { _clientCode = value; OnPropertyChanged(); OnPropertyChanged(nameof(AccountMeta)); } }
    public decimal InAssets { get => _inAssets; set { _inAssets = value; OnPropertyChanged(); OnPropertyChanged(nameof(InAssetsDisplay)); } }
    public decimal CurrentAssets { get => _currentAssets; set { _currentAssets = value; OnPropertyChanged(); OnPropertyChanged(nameof(CurrentAssetsDisplay)); } }
    public decimal ProfitLoss { get => _profitLoss; set { _profitLoss = value; OnPropertyChanged(); OnPropertyChanged(nameof(ProfitLossDisplay)); OnPropertyChanged(nameof(ProfitLossColor)); } }
    public ObservableCollection<PositionItem> Items { get; } = new();

    private string _connectorName = string.Empty;
    private string _clientCode = string.Empty;

    /// <summary>
    /// Joins only the non-empty parts with a middle dot: connector "X" with client code "C1" gives
    /// "X · C1", connector alone gives "X", and both empty give an empty string.
    /// </summary>
    public string AccountMeta
    {
        get
        {
            var parts = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(ConnectorName)) parts.Add(ConnectorName);
            if (!string.IsNullOrEmpty(ClientCode)) parts.Add(ClientCode);
            return string.Join(" · ", parts);
        }
    }
    public string InAssetsDisplay => $"{InAssets:N2} ₽";
    public string CurrentAssetsDisplay => $"{CurrentAssets:N2} ₽";
    /// <summary>
    /// Zero and positive values get an explicit plus sign, while negative values carry the minus
    /// from N2 formatting, so 0 shows as "+0.00 ₽" and -12.5 as "-12.50 ₽".
    /// </summary>
    public string ProfitLossDisplay => (ProfitLoss >= 0 ? "+" : "") + $"{ProfitLoss:N2} ₽";
    /// <summary>
    /// Zero takes the same colour as positive values, matching the plus sign above.
    /// </summary>
    public string ProfitLossColor => ProfitLoss >= 0 ? "#30D97A" : "#FF4D4D";
}

public sealed class PortfolioViewModel : TabViewModelBase
{
    public override string PageTitle => "Портфель";

    private const string UnknownAccount = "Неизвестный счёт";

    public ObservableCollection<AccountCardItem> Groups { get; } = new();

    /// <summary>
    /// Defaults to hiding rows whose quantity has dropped to zero; toggling it rebuilds the view at
    /// once.
    /// </summary>
    private bool _hideClosedPositions = true;
    public bool HideClosedPositions { get => _hideClosedPositions; set { _hideClosedPositions = value; OnPropertyChanged(); RefreshView(); } }

    private int _accountCount;
    public int AccountCount { get => _accountCount; private set { _accountCount = value; OnPropertyChanged(); } }

    private decimal _totalAssets;
    public decimal TotalAssets { get => _totalAssets; private set { _totalAssets = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalAssetsDisplay)); } }

    private decimal _totalPnL;
    public decimal TotalPnL { get => _totalPnL; private set { _totalPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalPnLDisplay)); OnPropertyChanged(nameof(TotalPnLColor)); } }

    public string TotalAssetsDisplay => $"{TotalAssets:N2} ₽";
    public string TotalPnLDisplay => (TotalPnL >= 0 ? "+" : "") + $"{TotalPnL:N2} ₽";
    public string TotalPnLColor => TotalPnL >= 0 ? "#30D97A" : "#FF4D4D";

    /// <summary>
    /// Position rows keyed by the raw AccountId plus ticker, with case-sensitive matching; nothing
    /// in this class removes entries, so a closed position stays here with Quantity 0 and is only
    /// hidden by the filter.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, PositionItem> _allPositions = new();
    /// <summary>
    /// Latest snapshot per account, keyed by the account id (or UnknownAccount when empty) and
    /// ignoring case; each new portfolio event replaces the previous entry.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, PortfolioSnapshot> _portfolios
        = new(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// FIFO legs per account and then per ticker, with both levels ignoring case; they supply
    /// realized P&amp;L and commission to ComputeAccountPnL.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, FifoLeg>> _legsByAccount
        = new(System.StringComparer.OrdinalIgnoreCase);
    // Unrealized P&L — по позиции целиком, независимо от дат сделок.
    private readonly System.Collections.Generic.Dictionary<string, decimal> _unrealizedByKey
        = new(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Holds only the portfolio figures that RefreshView puts on a card.
    /// </summary>
    private sealed class PortfolioSnapshot
    {
        public decimal InAssets { get; init; }
        public decimal CurrentAssets { get; init; }
        public string ConnectorName { get; init; } = string.Empty;
    }

    public PortfolioViewModel(IConnectorManager manager, GlobalFilterViewModel globalFilter, ISecuritiesApi securitiesApi)
        : base(manager, globalFilter, securitiesApi)
    {
        manager.PositionReceived += OnPositionReceived;
        manager.PortfolioReceived += OnPortfolioReceived;
        manager.TradeReceived += OnTradeReceived;
        // Started without awaiting, so the constructor returns before short names and the last
        // snapshots are loaded.
        _ = InitAsync();
    }

    private async Task InitAsync()
    {
        await LoadShortNamesAsync();
        // Each Apply call below triggers a full RefreshView, so start-up costs one rebuild per
        // replayed portfolio and position.
        Dispatch(() =>
        {
            foreach (var p in Manager.GetLastPortfolios()) ApplyPortfolio(p);
            foreach (var pos in Manager.GetLastPositions()) ApplyPosition(pos);
        });
    }

    private void OnPortfolioReceived(object? sender, BrokerPortfolio portfolio)
        => Dispatch(() => ApplyPortfolio(portfolio));

    private void ApplyPortfolio(BrokerPortfolio portfolio)
    {
        // An empty account id is stored under UnknownAccount so it merges with position rows that
        // RefreshView maps the same way.
        var key = string.IsNullOrEmpty(portfolio.AccountId) ? UnknownAccount : portfolio.AccountId;
        _portfolios[key] = new PortfolioSnapshot
        {
            InAssets = portfolio.InAssets,
            CurrentAssets = portfolio.CurrentAssets,
            ConnectorName = portfolio.ConnectorName
        };
        RefreshView();
    }

    private void OnTradeReceived(object? sender, BrokerTrade trade)
        => Dispatch(() => ApplyTrade(trade));

    /// <summary>
    /// Creates the account and ticker leg maps on first sight, then lets FifoLeg absorb the trade;
    /// trades change only a card's ProfitLoss, never the position rows.
    /// </summary>
    private void ApplyTrade(BrokerTrade trade)
    {
        var accountKey = string.IsNullOrEmpty(trade.AccountId) ? UnknownAccount : trade.AccountId;
        if (!_legsByAccount.TryGetValue(accountKey, out var legs))
        {
            legs = new System.Collections.Generic.Dictionary<string, FifoLeg>(System.StringComparer.OrdinalIgnoreCase);
            _legsByAccount[accountKey] = legs;
        }
        if (!legs.TryGetValue(trade.Ticker, out var leg))
        {
            leg = new FifoLeg();
            legs[trade.Ticker] = leg;
        }
        leg.Apply(trade);
        RefreshView();
    }

    private void OnPositionReceived(object? sender, BrokerPosition pos)
        => Dispatch(() => ApplyPosition(pos));

    private void ApplyPosition(BrokerPosition pos)
    {
        // This key maps an empty account to UnknownAccount so it matches the "account:" prefix
        // that ComputeAccountPnL builds from RefreshView's account names.
        var unrealizedKey = $"{(string.IsNullOrEmpty(pos.AccountId) ? UnknownAccount : pos.AccountId)}:{pos.Ticker}";
        var unrealized = PnlMath.Unrealized(pos);

        // A zero quantity drops the cached value, so a closed position adds nothing to the
        // account's unrealized P&L.
        if (pos.Quantity == 0)
        {
            _unrealizedByKey.Remove(unrealizedKey);
        }
        else
        {
            _unrealizedByKey[unrealizedKey] = unrealized;
        }

        // Unlike the unrealized key, this one uses the raw AccountId; RefreshView applies the
        // UnknownAccount mapping when it groups rows.
        var key = pos.AccountId + ":" + pos.Ticker;
        if (!_allPositions.TryGetValue(key, out var item))
        {
            // A zero-quantity update for a position never seen before creates no row, but it still
            // refreshes because the unrealized cache may have changed.
            if (pos.Quantity == 0) { RefreshView(); return; }
            item = new PositionItem
            {
                Ticker = pos.Ticker,
                Market = pos.Market,
                AccountId = pos.AccountId,
                ClientCode = pos.ClientCode,
                ShortName = ResolveShortName(pos.Ticker)
            };
            _allPositions[key] = item;
        }
        else if (string.IsNullOrEmpty(item.ShortName))
        {
            item.ShortName = ResolveShortName(pos.Ticker);
        }

        item.Quantity = pos.Quantity;
        // Price fields are overwritten only by positive values, so a later update carrying zeros
        // keeps the last known figures.
        if (pos.AveragePrice > 0) item.AveragePrice = pos.AveragePrice;
        if (pos.PointValue > 0) item.PointValue = pos.PointValue;
        // CurrentPrice falls back to AveragePrice only while no price has been set: a first update
        // with LastPrice 0 and AveragePrice 100 gives 100, a later LastPrice 105 gives 105, and a
        // further LastPrice 0 keeps 105.
        if (pos.LastPrice > 0) item.CurrentPrice = pos.LastPrice;
        else if (item.CurrentPrice == 0) item.CurrentPrice = item.AveragePrice;
        RefreshView();
    }

    /// <summary>
    /// Account P&amp;L is realized profit minus commission over all FIFO legs, plus the cached
    /// unrealized values of the account's open positions; for example, realized 1500, commission
    /// 200 and unrealized -300 give 1000. The ticker filter does not narrow it, so a card shows the
    /// result for the whole account.
    /// </summary>
    private decimal ComputeAccountPnL(string account)
    {
        decimal realized;
        decimal commission;
        if (_legsByAccount.TryGetValue(account, out var legs))
        {
            realized = legs.Values.Sum(l => l.RealizedPnL);
            commission = legs.Values.Sum(l => l.Commission);
        }
        else
        {
            realized = 0m;
            commission = 0m;
        }

        // The trailing colon keeps account "A1" from also summing the keys of account "A10".
        var prefix = account + ":";
        decimal unrealized = _unrealizedByKey
            .Where(kv => kv.Key.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
            .Sum(kv => kv.Value);

        return realized - commission + unrealized;
    }

    /// <summary>
    /// Clears Groups and rebuilds it on every change, so each event recreates all cards instead of
    /// updating them in place.
    /// </summary>
    protected override void RefreshView()
    {
        Groups.Clear();

        // Accounts come from both positions and portfolios, so an account that has only a
        // snapshot, or only positions, can still get a card.
        var allAccounts = _allPositions.Values
            .Select(p => string.IsNullOrEmpty(p.AccountId) ? UnknownAccount : p.AccountId)
            .Concat(_portfolios.Keys)
            .Distinct(System.StringComparer.OrdinalIgnoreCase)
            .OrderBy(a => a, System.StringComparer.OrdinalIgnoreCase);

        foreach (var accountId in allAccounts)
        {
            if (!GlobalFilter.MatchesClient(accountId))
                continue;

            // A row must belong to this account (case-insensitive, with empty ids mapped to
            // UnknownAccount) and pass the ticker filter; closed rows stay only while
            // HideClosedPositions is off.
            var filtered = _allPositions.Values
                .Where(p => (string.IsNullOrEmpty(p.AccountId) ? UnknownAccount : p.AccountId).Equals(accountId, System.StringComparison.OrdinalIgnoreCase))
                .Where(p => GlobalFilter.Matches(p.Ticker, accountId, p.ShortName))
                .Where(p => !_hideClosedPositions || p.Quantity != 0)
                .OrderBy(p => p.Ticker)
                .ToList();

            _portfolios.TryGetValue(accountId, out var snapshot);
            // A snapshot whose two asset figures are both zero counts as no data, so an account
            // with no visible rows and zero assets gets no card.
            var hasPortfolioData = snapshot != null && (snapshot.CurrentAssets != 0 || snapshot.InAssets != 0);

            if (filtered.Count > 0 || hasPortfolioData)
            {
                // The client code comes from the first visible row in ticker order, so a card
                // without visible rows shows none.
                var group = new AccountCardItem
                {
                    AccountId = accountId,
                    ClientCode = filtered.FirstOrDefault()?.ClientCode ?? string.Empty,
                    ConnectorName = snapshot?.ConnectorName ?? string.Empty,
                    InAssets = snapshot?.InAssets ?? 0,
                    CurrentAssets = snapshot?.CurrentAssets ?? 0,
                    ProfitLoss = ComputeAccountPnL(accountId),
                };
                foreach (var p in filtered) group.Items.Add(p);
                Groups.Add(group);
            }
        }

        UpdateTotals();
    }

    /// <summary>
    /// Totals cover only the cards that are shown, so the filters also narrow the account count,
    /// assets and P&amp;L.
    /// </summary>
    private void UpdateTotals()
    {
        AccountCount = Groups.Count;
        TotalAssets = Groups.Sum(g => g.CurrentAssets);
        TotalPnL = Groups.Sum(g => g.ProfitLoss);
    }
}

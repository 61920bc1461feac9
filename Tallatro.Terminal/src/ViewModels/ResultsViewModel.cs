/*
 * Builds per-account trading results from live trade and position events. Trades add counts,
 * volume, commission and FIFO realized P&L to a per-ticker ResultItem, and positions supply each
 * item's unrealized figure through a cache. The master groups in _groups hold every item;
 * RefreshView copies the filtered items into fresh groups for display and sums the grand totals
 * from those copies. At start, InitAsync loads short names and then replays only the last
 * positions, not past trades.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Tallatro.Connectors.Abstractions;
using Tallatro.Client.Api;
using Tallatro.Terminal.Models;
using Tallatro.Terminal.Trading;

namespace Tallatro.Terminal.ViewModels;

public sealed class ResultsViewModel : TabViewModelBase
{
    public override string PageTitle => "Результаты";

    private const string UnknownAccount = "Неизвестный счёт";

    public ObservableCollection<AccountResultGroup> Groups { get; } = new();

    /// <summary>
    /// Latest daily unrealized value per account:ticker, ignoring case, so a trade that arrives
    /// after its position can pick the value up.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, decimal> _unrealizedByKey
        = new(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Master groups keyed by the normalised account id with case-sensitive matching; they are
    /// never bound to the view directly.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, AccountResultGroup> _groups = new();

    private bool _hideZeroPnL;
    /// <summary>
    /// Hides rows whose realized and unrealized P&amp;L are both zero; toggling it rebuilds the
    /// view at once.
    /// </summary>
    public bool HideZeroPnL { get => _hideZeroPnL; set { _hideZeroPnL = value; OnPropertyChanged(); RefreshView(); } }

    private int _grandTotalTrades;
    public int GrandTotalTrades { get => _grandTotalTrades; private set { _grandTotalTrades = value; OnPropertyChanged(); } }

    private decimal _grandTotalVolume;
    public decimal GrandTotalVolume { get => _grandTotalVolume; private set { _grandTotalVolume = value; OnPropertyChanged(); OnPropertyChanged(nameof(GrandTotalVolumeDisplay)); } }

    private decimal _grandTotalCommission;
    public decimal GrandTotalCommission { get => _grandTotalCommission; private set { _grandTotalCommission = value; OnPropertyChanged(); OnPropertyChanged(nameof(GrandTotalCommissionDisplay)); } }

    private decimal _grandTotalRealizedPnL;
    public decimal GrandTotalRealizedPnL { get => _grandTotalRealizedPnL; private set { _grandTotalRealizedPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(GrandTotalRealizedPnLDisplay)); OnPropertyChanged(nameof(GrandTotalRealizedPnLColor)); } }

    private decimal _grandTotalNetPnL;
    public decimal GrandTotalNetPnL { get => _grandTotalNetPnL; private set { _grandTotalNetPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(GrandTotalNetPnLDisplay)); OnPropertyChanged(nameof(GrandTotalNetPnLColor)); } }

    public string GrandTotalVolumeDisplay => _grandTotalVolume.ToString("N2");
    /// <summary>
    /// A zero or negative commission total is shown as a dash instead of a number.
    /// </summary>
    public string GrandTotalCommissionDisplay => _grandTotalCommission > 0 ? _grandTotalCommission.ToString("N2") : "—";
    public string GrandTotalRealizedPnLDisplay => Pnl.Format(_grandTotalRealizedPnL);
    public string GrandTotalNetPnLDisplay => Pnl.Format(_grandTotalNetPnL);
    public string GrandTotalRealizedPnLColor => Pnl.Color(_grandTotalRealizedPnL);
    public string GrandTotalNetPnLColor => Pnl.Color(_grandTotalNetPnL);

    public ResultsViewModel(IConnectorManager manager, GlobalFilterViewModel globalFilter, ISecuritiesApi securitiesApi)
        : base(manager, globalFilter, securitiesApi)
    {
        manager.TradeReceived += OnTradeReceived;
        manager.PositionReceived += OnPositionReceived;
        _ = InitAsync();
    }

    private async Task InitAsync()
    {
        await LoadShortNamesAsync();
        Dispatch(() =>
        {
            foreach (var pos in Manager.GetLastPositions())
                ApplyPosition(pos);
        });
    }

    private void OnTradeReceived(object? sender, BrokerTrade trade)
        => Dispatch(() => ApplyTrade(trade));

    private void ApplyTrade(BrokerTrade trade)
    {
        var accountKey = string.IsNullOrEmpty(trade.AccountId) ? UnknownAccount : trade.AccountId;

        var group = GetOrCreateGroup(accountKey);
        var item = GetOrCreateItem(group, accountKey, trade.Ticker, trade.Market);

        item.TradeCount++;
        item.TotalVolume += trade.Value;
        item.TotalCommission += trade.Commission;

        // Any direction other than Buy is counted as a sell.
        if (trade.Direction == Tallatro.Connectors.Abstractions.TradeDirection.Buy)
            item.BuyCount++;
        else
            item.SellCount++;

        item.ApplyFifo(trade);

        // Подтянуть unrealized из кеша (если позиция для этого тикера уже пришла).
        if (_unrealizedByKey.TryGetValue(accountKey + ":" + trade.Ticker, out var u))
            item.UnrealizedPnL = u;

        // The master totals are recalculated here, while RefreshView computes separate totals from
        // its filtered copies.
        group.RecalcTotals();
        RefreshView();
    }

    private void OnPositionReceived(object? sender, BrokerPosition pos)
        => Dispatch(() => ApplyPosition(pos));

    private void ApplyPosition(BrokerPosition pos)
    {
        var accountKey = string.IsNullOrEmpty(pos.AccountId) ? UnknownAccount : pos.AccountId;
        var key = accountKey + ":" + pos.Ticker;
        // Uses the daily unrealized figure, unlike the whole-position figure that the portfolio
        // view uses.
        var unrealized = Tallatro.Terminal.Trading.PnlMath.DailyUnrealized(pos);

        // A zero quantity removes the cache entry, yet an existing row below still receives this
        // update's computed value.
        if (pos.Quantity == 0)
        {
            _unrealizedByKey.Remove(key);
        }
        else
        {
            _unrealizedByKey[key] = unrealized;
        }

        var group = GetOrCreateGroup(accountKey);
        // Rows are matched by ticker with case-sensitive equality, while the cache ignores case.
        var item = group.Items.FirstOrDefault(i => i.Ticker == pos.Ticker);
        if (item == null)
        {
            // A closed position with no row creates none, but its group already exists by now;
            // RefreshView skips groups that have no visible rows.
            if (pos.Quantity == 0) { group.RecalcTotals(); RefreshView(); return; }
            item = GetOrCreateItem(group, accountKey, pos.Ticker, pos.Market);
        }

        item.UnrealizedPnL = unrealized;
        group.RecalcTotals();
        RefreshView();
    }

    private AccountResultGroup GetOrCreateGroup(string accountKey)
    {
        if (!_groups.TryGetValue(accountKey, out var group))
        {
            group = new AccountResultGroup { AccountId = accountKey };
            _groups[accountKey] = group;
        }
        return group;
    }

    /// <summary>
    /// Finds a row by ticker or creates it on first use; a row whose short name is still empty gets
    /// another lookup, which covers names that loaded after the row was made.
    /// </summary>
    private ResultItem GetOrCreateItem(AccountResultGroup group, string accountKey, string ticker, string market)
    {
        var item = group.Items.FirstOrDefault(i => i.Ticker == ticker);
        if (item == null)
        {
            item = new ResultItem
            {
                AccountId = accountKey,
                Ticker = ticker,
                Market = market,
                ShortName = ResolveShortName(ticker)
            };
            group.Items.Add(item);
        }
        else if (string.IsNullOrEmpty(item.ShortName))
        {
            item.ShortName = ResolveShortName(ticker);
        }
        return item;
    }

    /// <summary>
    /// Display groups are fresh copies that hold the same item objects but total only the visible
    /// ones, so the master groups keep their full totals; for example, an account with rows A and
    /// B, where the filter keeps only A, shows A's figures alone.
    /// </summary>
    protected override void RefreshView()
    {
        Groups.Clear();
        foreach (var group in _groups.Values.OrderBy(g => g.AccountId))
        {
            if (!GlobalFilter.MatchesClient(group.AccountId))
                continue;

            var filtered = group.Items
                .Where(i => GlobalFilter.Matches(i.Ticker, group.AccountId, i.ShortName))
                .Where(i => !_hideZeroPnL || (i.RealizedPnL != 0 || i.UnrealizedPnL != 0))
                .OrderBy(i => i.Ticker)
                .ToList();

            // Accounts with no visible rows produce no display group.
            if (filtered.Count == 0)
                continue;

            var newGroup = new AccountResultGroup { AccountId = group.AccountId };
            foreach (var item in filtered) newGroup.Items.Add(item);
            newGroup.RecalcTotals();
            Groups.Add(newGroup);
        }

        UpdateGrandTotals();
    }

    /// <summary>
    /// Grand totals are sums over the displayed groups, so the filters narrow them as well.
    /// </summary>
    private void UpdateGrandTotals()
    {
        GrandTotalTrades = Groups.Sum(g => g.TotalTrades);
        GrandTotalVolume = Groups.Sum(g => g.TotalVolume);
        GrandTotalCommission = Groups.Sum(g => g.TotalCommission);
        GrandTotalRealizedPnL = Groups.Sum(g => g.TotalRealizedPnL);
        GrandTotalNetPnL = Groups.Sum(g => g.TotalNetPnL);
    }
}

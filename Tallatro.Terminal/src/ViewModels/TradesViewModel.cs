/*
 * Keeps every trade raised by the connector manager's TradeReceived event, newest first and capped
 * at 10,000, plus a filtered copy that is rebuilt from scratch on each change. Each incoming trade
 * becomes a TradeItem with its short name from the base-class lookup and is inserted on the WPF
 * dispatcher thread; RefreshView then applies the global filter and the quick flags, and
 * UpdateStats recounts the filtered rows. The lookup loads in the background at construction,
 * after which unnamed rows are filled and the view rebuilt.
 */
using System.Collections.ObjectModel;
using ObservableObject = Tallatro.WpfUI.Infrastructure.ObservableObject;
using IHasPageTitle = Tallatro.WpfUI.Infrastructure.IHasPageTitle;
using Tallatro.Client.Api;
using Tallatro.Connectors.Abstractions;
using Tallatro.Terminal.Models;

namespace Tallatro.Terminal.ViewModels;

/// <summary>ViewModel вкладки Trades — отображает все сделки по всем подключениям.</summary>
public sealed class TradesViewModel : TabViewModelBase
{
    public override string PageTitle => "Мои сделки";

    /// <summary>Все сделки — источник данных (инкрементально пополняется).</summary>
    public ObservableCollection<TradeItem> Trades { get; } = new();

    /// <summary>Отфильтрованное представление для DataGrid.</summary>
    public ObservableCollection<TradeItem> FilteredTrades { get; } = new();

    // ── Быстрые фильтры ──────────────────────────────────────────────────────

    private bool _showBuys = true;
    public bool ShowBuys
    {
        get => _showBuys;
        // Each quick-flag setter rebuilds the filtered list at once, so the grid and counters
        // follow the checkbox without a separate call.
        set { _showBuys = value; OnPropertyChanged(); RefreshView(); }
    }

    private bool _showSells = true;
    public bool ShowSells
    {
        get => _showSells;
        set { _showSells = value; OnPropertyChanged(); RefreshView(); }
    }

    private bool _showMakersOnly;
    public bool ShowMakersOnly
    {
        get => _showMakersOnly;
        set { _showMakersOnly = value; OnPropertyChanged(); RefreshView(); }
    }

    private bool _showTakersOnly;
    /// <summary>
    /// If both ShowMakersOnly and ShowTakersOnly are set, every row is rejected and the filtered
    /// list is empty.
    /// </summary>
    public bool ShowTakersOnly
    {
        get => _showTakersOnly;
        set { _showTakersOnly = value; OnPropertyChanged(); RefreshView(); }
    }

    // ── Статистика ───────────────────────────────────────────────────────────

    private int _totalCount;
    public int TotalCount { get => _totalCount; private set { _totalCount = value; OnPropertyChanged(); } }

    private int _buyCount;
    public int BuyCount { get => _buyCount; private set { _buyCount = value; OnPropertyChanged(); } }

    private int _sellCount;
    public int SellCount { get => _sellCount; private set { _sellCount = value; OnPropertyChanged(); } }

    private int _makerCount;
    public int MakerCount { get => _makerCount; private set { _makerCount = value; OnPropertyChanged(); } }

    private int _takerCount;
    public int TakerCount { get => _takerCount; private set { _takerCount = value; OnPropertyChanged(); } }

    private decimal _totalVolume;
    public decimal TotalVolume
    {
        get => _totalVolume;
        private set
        {
            _totalVolume = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(TotalVolumeDisplay));
        }
    }

    /// <summary>
    /// "N2" follows the current culture, so 1234.5 shows as "1,234.50" under en-US.
    /// </summary>
    public string TotalVolumeDisplay => TotalVolume.ToString("N2");

    public TradesViewModel(
        IConnectorManager manager,
        GlobalFilterViewModel globalFilter,
        ISecuritiesApi securitiesApi)
        : base(manager, globalFilter, securitiesApi)
    {
        Manager.TradeReceived += OnTradeReceived;
        // Подтягиваем справочник и дополняем уже загруженные сделки (фон не блокируем).
        _ = InitShortNamesAsync();
    }

    /// <summary>
    /// Подтянуть справочник, проставить <see cref="TradeItem.ShortName"/> для всех уже
    /// накопленных сделок и пересобрать представление.
    /// </summary>
    private async Task InitShortNamesAsync()
    {
        // The base method swallows API errors, so the continuation below always runs, possibly
        // with an empty lookup.
        await LoadShortNamesAsync();
        Dispatch(() =>
        {
            // Only empty names are filled, so trades that arrived before the lookup finished get
            // their name here and names already set are kept.
            foreach (var t in Trades)
                if (string.IsNullOrEmpty(t.ShortName))
                    t.ShortName = ResolveShortName(t.Ticker);
            RefreshView();
        });
    }

    /// <summary>Публичный метод для пересчёта фильтра.</summary>
    public void RefreshFilter() => RefreshView();

    private void OnTradeReceived(object? sender, BrokerTrade trade)
    {
        var item = TradeItem.FromBrokerTrade(trade);
        // Resolved before dispatch; while the lookup is still loading this yields an empty string.
        item.ShortName = ResolveShortName(item.Ticker);
        Dispatch(() =>
        {
            Trades.Insert(0, item);   // новые сделки — сверху
            // Insertions go to index 0, so removing the last element drops the oldest trade; the
            // 10,001st insertion removes one row.
            if (Trades.Count > 10_000) Trades.RemoveAt(Trades.Count - 1); // не даём расти бесконечно
            RefreshView();
        });
    }

    protected override void RefreshView()
    {
        FilteredTrades.Clear();

        foreach (var t in Trades)
        {
            if (!GlobalFilter.Matches(t.Ticker, t.AccountId, t.ShortName)) continue;
            if ( t.IsBuy  &&  !_showBuys)  continue;
            if (!t.IsBuy  &&  !_showSells)  continue;
            if (_showMakersOnly  &&  !t.IsMaker)  continue;
            if (_showTakersOnly  &&   t.IsMaker)  continue;
            FilteredTrades.Add(t);
        }

        UpdateStats();
    }

    private void UpdateStats()
    {
        TotalCount  = FilteredTrades.Count;
        BuyCount    = FilteredTrades.Count(t =>  t.IsBuy);
        SellCount   = FilteredTrades.Count(t => !t.IsBuy);
        MakerCount  = FilteredTrades.Count(t =>  t.IsMaker);
        TakerCount  = FilteredTrades.Count(t => !t.IsMaker);
        // The volume setter also raises a change notification for TotalVolumeDisplay, keeping the
        // formatted text in step.
        TotalVolume = FilteredTrades.Sum(t => t.Value);
    }
}

/*
 * Holds one account-and-instrument row of the results table and keeps its figures in step for data
 * binding. Each setter stores its field and then raises PropertyChanged for itself and for the
 * display and color properties derived from it. Commission, realized and unrealized P&L setters
 * also call RecalcNet, so NetPnL stays current whichever one changes. Realized P&L comes only
 * through ApplyFifo, which passes each trade to a private FifoLeg and copies back its running
 * total.
 */
using System.ComponentModel;
using Tallatro.Connectors.Abstractions;
using Tallatro.Terminal.Trading;

namespace Tallatro.Terminal.Models;

/// <summary>
/// Represents a single instrument-account row in the results table.
/// Collects executed trades and computes FIFO realized P&L, unrealized P&L, and commission.
/// Each ResultItem belongs to a specific account.
/// </summary>
public sealed class ResultItem : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name; the derived read-only properties have
    /// no setter, so they are raised by passing nameof explicitly.
    /// </summary>
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    /// <summary>Account identifier this row belongs to.</summary>
    public string AccountId { get; init; } = string.Empty;

    /// <summary>Instrument ticker symbol.</summary>
    public string Ticker { get; init; } = string.Empty;

    /// <summary>Trading market.</summary>
    public string Market { get; init; } = string.Empty;

    /// <summary>Short name of the instrument. Empty until it is set.</summary>
    public string ShortName
    {
        get => _shortName;
        // HasShortName is computed from the field, so it must be raised here or bound views keep
        // the old value.
        set { _shortName = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasShortName)); }
    }
    private string _shortName = string.Empty;

    /// <summary>True when ShortName is not empty.</summary>
    public bool HasShortName => !string.IsNullOrEmpty(_shortName);

    // ── Counters ──────────────────────────────────────────────────────────────

    public int TradeCount
    {
        get => _tradeCount;
        set { _tradeCount = value; OnPropertyChanged(); }
    }
    private int _tradeCount;

    public int BuyCount
    {
        get => _buyCount;
        set { _buyCount = value; OnPropertyChanged(); }
    }
    private int _buyCount;

    public int SellCount
    {
        get => _sellCount;
        set { _sellCount = value; OnPropertyChanged(); }
    }
    private int _sellCount;

    public decimal TotalVolume
    {
        get => _totalVolume;
        set { _totalVolume = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalVolumeDisplay)); }
    }
    private decimal _totalVolume;

    public decimal TotalCommission
    {
        get => _totalCommission;
        // The field is assigned before RecalcNet runs, so NetPnL uses the new commission; events
        // fire even when the value is unchanged.
        set { _totalCommission = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalCommissionDisplay)); RecalcNet(); }
    }
    private decimal _totalCommission;

    public decimal RealizedPnL
    {
        get => _realizedPnL;
        private set { _realizedPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(RealizedPnLDisplay)); OnPropertyChanged(nameof(RealizedPnLColor)); RecalcNet(); }
    }
    private decimal _realizedPnL;

    public decimal UnrealizedPnL
    {
        get => _unrealizedPnL;
        set { _unrealizedPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(UnrealizedPnLDisplay)); OnPropertyChanged(nameof(UnrealizedPnLColor)); RecalcNet(); }
    }
    private decimal _unrealizedPnL;

    public decimal NetPnL
    {
        get => _netPnL;
        // Private setter: only RecalcNet changes NetPnL.
        private set { _netPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(NetPnLDisplay)); OnPropertyChanged(nameof(NetPnLColor)); }
    }
    private decimal _netPnL;

    /// <summary>
    /// Keeps its state across ApplyFifo calls for this row only.
    /// </summary>
    private readonly FifoLeg _leg = new();

    /// <summary>
    /// Example: realized 100, commission 5, unrealized -20 gives 100 - 5 + (-20) = 75.
    /// </summary>
    private void RecalcNet() => NetPnL = _realizedPnL - _totalCommission + _unrealizedPnL;

    // ── FIFO P&L ──────────────────────────────────────────────────────────────

    /// <summary>Applies one trade to the running FIFO queue and updates RealizedPnL.</summary>
    public void ApplyFifo(BrokerTrade trade)
    {
        // Only RealizedPnL changes here; counters, volume and commission are set separately by the
        // caller.
        _leg.Apply(trade);
        RealizedPnL = _leg.RealizedPnL;
    }

    // ── Display helpers ───────────────────────────────────────────────────────

    public string TotalVolumeDisplay => _totalVolume.ToString("N2");
    /// <summary>
    /// Shows a dash when commission is zero or negative.
    /// </summary>
    public string TotalCommissionDisplay => _totalCommission > 0 ? _totalCommission.ToString("N2") : "—";

    public string RealizedPnLDisplay => Pnl.Format(_realizedPnL);
    public string UnrealizedPnLDisplay => Pnl.Format(_unrealizedPnL);
    public string NetPnLDisplay => Pnl.Format(_netPnL);

    public string RealizedPnLColor => Pnl.Color(_realizedPnL);
    public string UnrealizedPnLColor => Pnl.Color(_unrealizedPnL);
    public string NetPnLColor => Pnl.Color(_netPnL);
}

/*
 * Groups one trading account's instrument results under a header row for a data-bound view. Items
 * holds the ResultItem rows, and RecalcTotals sums their trade counts, volume, commission and
 * realized, unrealized and net PnL into the totals. Nothing recalculates automatically, so a
 * caller must call RecalcTotals after changing Items or any row. Each total's setter raises
 * notifications for itself and for its derived display string, and for its color string where one
 * exists. This keeps the read-only strings in step with the field they read.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Tallatro.Terminal.Models;

/// <summary>
/// Строка-заголовок результатов: объединяет инструменты одного торгового счёта.
/// </summary>
public sealed class AccountResultGroup : INotifyPropertyChanged
{
    public string AccountId { get; init; } = string.Empty;

    public ObservableCollection<ResultItem> Items { get; } = new();

    // ---- приватные поля ----
    private int     _totalTrades;
    private decimal _totalVolume;
    private decimal _totalCommission;
    private decimal _totalRealizedPnL;
    private decimal _totalUnrealizedPnL;
    private decimal _totalNetPnL;

    public int TotalTrades
    {
        get => _totalTrades;
        // Only TotalTrades is notified because no display string derives from it.
        set { _totalTrades = value; OnPropertyChanged(); }
    }

    public decimal TotalVolume
    {
        get => _totalVolume;
        // TotalVolumeDisplay reads the field directly, so it has to be notified here or its
        // binding would keep the old text.
        set { _totalVolume = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalVolumeDisplay)); }
    }

    public decimal TotalCommission
    {
        get => _totalCommission;
        set { _totalCommission = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalCommissionDisplay)); }
    }

    public decimal TotalRealizedPnL
    {
        get => _totalRealizedPnL;
        set { _totalRealizedPnL = value; OnPropertyChanged();
              OnPropertyChanged(nameof(TotalRealizedPnLDisplay)); OnPropertyChanged(nameof(TotalRealizedPnLColor)); }
    }

    public decimal TotalUnrealizedPnL
    {
        get => _totalUnrealizedPnL;
        set { _totalUnrealizedPnL = value; OnPropertyChanged();
              OnPropertyChanged(nameof(TotalUnrealizedPnLDisplay)); OnPropertyChanged(nameof(TotalUnrealizedPnLColor)); }
    }

    public decimal TotalNetPnL
    {
        get => _totalNetPnL;
        set { _totalNetPnL = value; OnPropertyChanged();
              OnPropertyChanged(nameof(TotalNetPnLDisplay)); OnPropertyChanged(nameof(TotalNetPnLColor)); }
    }

    /// <summary>
    /// N2 prints two decimals with the current culture's group and decimal separators.
    /// </summary>
    public string TotalVolumeDisplay         => _totalVolume.ToString("N2");
    /// <summary>
    /// A commission of zero or below shows "—" instead of a number, so an account with no fees
    /// shows a dash.
    /// </summary>
    public string TotalCommissionDisplay     => _totalCommission > 0 ? _totalCommission.ToString("N2") : "—";
    public string TotalRealizedPnLDisplay    => Pnl.Format(_totalRealizedPnL);
    public string TotalUnrealizedPnLDisplay  => Pnl.Format(_totalUnrealizedPnL);
    public string TotalNetPnLDisplay         => Pnl.Format(_totalNetPnL);

    public string TotalRealizedPnLColor   => Pnl.Color(_totalRealizedPnL);
    public string TotalUnrealizedPnLColor => Pnl.Color(_totalUnrealizedPnL);
    public string TotalNetPnLColor        => Pnl.Color(_totalNetPnL);

    public void RecalcTotals()
    {
        // Each sum is assigned through its property so that every total fires its notifications.
        // The six sums make six separate passes over Items.
        TotalTrades        = Items.Sum(i => i.TradeCount);
        TotalVolume        = Items.Sum(i => i.TotalVolume);
        TotalCommission    = Items.Sum(i => i.TotalCommission);
        TotalRealizedPnL   = Items.Sum(i => i.RealizedPnL);
        TotalUnrealizedPnL = Items.Sum(i => i.UnrealizedPnL);
        TotalNetPnL        = Items.Sum(i => i.NetPnL);
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

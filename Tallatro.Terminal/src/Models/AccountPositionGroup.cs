/*
 * Groups one trading account's positions under a header row for a data-bound view. Items holds the
 * PositionItem rows, and RecalcTotals folds them into the open-position count and three PnL sums.
 * The totals do not follow changes to Items or to an item's values by themselves, so a caller must
 * call RecalcTotals after such changes. Each total's setter also raises notifications for the
 * read-only display and color strings derived from it, so bindings on those strings refresh as
 * well.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Tallatro.Terminal.Models;

/// <summary>
/// Строка-заголовок позиций: объединяет позиции одного торгового счёта.
/// </summary>
public sealed class AccountPositionGroup : INotifyPropertyChanged
{
    public string AccountId   { get; init; } = string.Empty;
    public string ClientCode  { get; init; } = string.Empty;

    /// <summary>
    /// The collection itself is never replaced; rows are added and removed in place, and the view
    /// observes those changes.
    /// </summary>
    public ObservableCollection<PositionItem> Items { get; } = new();

    public string TitleCode
    {
        // Prefers ClientCode and falls back to AccountId when ClientCode is null or empty.
        get => string.IsNullOrEmpty(ClientCode) ? AccountId : ClientCode;
    }

    public string AccountSuffix
    {
        get
        {
            // A suffix appears only when both codes are present and differ: ClientCode "C1" with
            // AccountId "A7" gives "(A7)". Equal codes, or either one missing, give an empty
            // string.
            if (string.IsNullOrEmpty(ClientCode) || string.IsNullOrEmpty(AccountId)) return string.Empty;
            return ClientCode == AccountId ? string.Empty : $"({AccountId})";
        }
    }

    public bool HasAccountSuffix => !string.IsNullOrEmpty(AccountSuffix);

    private int     _openCount;
    private decimal _totalRealizedPnL;
    private decimal _totalUnrealizedPnL;
    private decimal _totalPnL;

    public int OpenCount
    {
        get => _openCount;
        // The notification is raised on every set, even when the value is unchanged.
        set { _openCount = value; OnPropertyChanged(); }
    }

    public decimal TotalRealizedPnL
    {
        get => _totalRealizedPnL;
        set { _totalRealizedPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalRealizedPnLDisplay)); OnPropertyChanged(nameof(TotalRealizedPnLColor)); }
    }

    public decimal TotalUnrealizedPnL
    {
        get => _totalUnrealizedPnL;
        set { _totalUnrealizedPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalUnrealizedPnLDisplay)); OnPropertyChanged(nameof(TotalUnrealizedPnLColor)); }
    }

    public decimal TotalPnL
    {
        get => _totalPnL;
        set { _totalPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalPnLDisplay)); OnPropertyChanged(nameof(TotalPnLColor)); }
    }

    /// <summary>
    /// Sections apply to positive, negative and zero values: 1.5 gives "+1.5" and -3 gives "-3". A
    /// nonzero value that rounds to zero at two decimals, such as 0.001, uses the zero section and
    /// prints "0".
    /// </summary>
    public string TotalRealizedPnLDisplay   => _totalRealizedPnL.ToString("+0.##;-0.##;0");
    public string TotalUnrealizedPnLDisplay => _totalUnrealizedPnL.ToString("+0.##;-0.##;0");
    public string TotalPnLDisplay           => _totalPnL.ToString("+0.##;-0.##;0");

    public string TotalRealizedPnLColor   => Pnl.Color(_totalRealizedPnL);
    public string TotalUnrealizedPnLColor => Pnl.Color(_totalUnrealizedPnL);
    public string TotalPnLColor           => Pnl.Color(_totalPnL);

    public void RecalcTotals()
    {
        // A row with quantity 0 stays in Items and is not counted as open, but its realized PnL
        // still goes into the sums below.
        OpenCount           = Items.Count(i => i.Quantity != 0);
        TotalRealizedPnL    = Items.Sum(i => i.RealizedPnL);
        TotalUnrealizedPnL  = Items.Sum(i => i.UnrealizedPnL);
        TotalPnL            = Items.Sum(i => i.TotalPnL);
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the name of the calling property, so setters can call this without
    /// an argument.
    /// </summary>
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

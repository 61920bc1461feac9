/*
 * Holds one instrument's position row and keeps its PnL current as its inputs change. Setting
 * Quantity, AveragePrice, CurrentPrice or PointValue recomputes UnrealizedPnL. That setter in turn
 * recomputes TotalPnL, and setting RealizedPnL recomputes TotalPnL directly. After any of these
 * setters, TotalPnL therefore equals realized plus unrealized. Direction, colors and display
 * strings are read-only and refresh through the notifications the setters raise.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallatro.Terminal.Models;

/// <summary>
/// Строка позиции по инструменту.
/// </summary>
public sealed class PositionItem : INotifyPropertyChanged
{
    public string Ticker    { get; init; } = string.Empty;
    private string _shortName = string.Empty;
    public string ShortName
    {
        get => _shortName;
        // HasShortName derives from the same field, so it is notified together with ShortName.
        set { _shortName = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasShortName)); }
    }
    public bool   HasShortName => !string.IsNullOrEmpty(_shortName);
    public string Market    { get; init; } = string.Empty;
    public string AccountId { get; init; } = string.Empty;
    public string ClientCode { get; init; } = string.Empty;

    /// <summary>Стоимость одного пункта цены (по умолчанию 1).</summary>
    private decimal _pointValue = 1m;
    public decimal PointValue
    {
        get => _pointValue;
        // A zero or negative point value is replaced by 1, so 0 or -5 both store 1. The
        // notification fires before the PnL is recalculated.
        set { _pointValue = (value <= 0m) ? 1m : value; OnPropertyChanged(); RecalcUnrealized(); }
    }

    private decimal _quantity;
    public decimal Quantity
    {
        get => _quantity;
        // The sign of Quantity carries the direction: positive means long, negative means short
        // and zero means closed.
        set { _quantity = value; OnPropertyChanged(); OnPropertyChanged(nameof(Direction));
              OnPropertyChanged(nameof(DirectionColor)); OnPropertyChanged(nameof(QuantityDisplay));
              RecalcUnrealized(); }
    }

    private decimal _averagePrice;
    public decimal AveragePrice
    {
        get => _averagePrice;
        set { _averagePrice = value; OnPropertyChanged(); OnPropertyChanged(nameof(AveragePriceDisplay));
              RecalcUnrealized(); }
    }

    private decimal _currentPrice;
    public decimal CurrentPrice
    {
        get => _currentPrice;
        set { _currentPrice = value; OnPropertyChanged(); OnPropertyChanged(nameof(CurrentPriceDisplay));
              RecalcUnrealized(); }
    }

    private decimal _realizedPnL;
    public decimal RealizedPnL
    {
        get => _realizedPnL;
        set { _realizedPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(RealizedPnLDisplay));
              OnPropertyChanged(nameof(RealizedPnLColor)); RecalcTotal(); }
    }

    private decimal _unrealizedPnL;
    public decimal UnrealizedPnL
    {
        get => _unrealizedPnL;
        // The setter is private, and only RecalcUnrealized assigns it; the assignment chains into
        // RecalcTotal.
        private set { _unrealizedPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(UnrealizedPnLDisplay));
              OnPropertyChanged(nameof(UnrealizedPnLColor)); RecalcTotal(); }
    }

    private decimal _totalPnL;
    public decimal TotalPnL
    {
        get => _totalPnL;
        private set { _totalPnL = value; OnPropertyChanged(); OnPropertyChanged(nameof(TotalPnLDisplay));
              OnPropertyChanged(nameof(TotalPnLColor)); }
    }

    private void RecalcUnrealized()
    {
        // Example: average 100, current 105, quantity -2 and point value 10 give (105-100)*-2*10 =
        // -100, so a short loses as the price rises. A current price of 0 or a flat quantity
        // yields 0.
        UnrealizedPnL = (_currentPrice > 0 && _quantity != 0)
            ? (_currentPrice - _averagePrice) * _quantity * _pointValue
            : 0m;
    }

    /// <summary>
    /// Reads both fields, so it must run after either one has been stored.
    /// </summary>
    private void RecalcTotal() => TotalPnL = _realizedPnL + _unrealizedPnL;

    // ---- Форматирование ----

    /// <summary>Направление: "Long", "Short" или "Закрыта".</summary>
    public string Direction => _quantity switch
    {
        > 0 => "Long",
        < 0 => "Short",
        _   => "Закрыта"
    };

    /// <summary>
    /// The three branches mirror Direction: long, short and closed each get their own color string.
    /// </summary>
    public string DirectionColor => _quantity switch
    {
        > 0 => "#30D97A",
        < 0 => "#F45151",
        _   => "#8E9BB5"
    };

    /// <summary>Количество: абсолютное значение без знака.</summary>
    public string QuantityDisplay => Math.Abs(_quantity).ToString("N0");

    /// <summary>
    /// Prices of zero or below display "—", which covers a row with no quote or no fills yet.
    /// </summary>
    public string AveragePriceDisplay => _averagePrice > 0 ? _averagePrice.ToString("N2") : "—";
    public string CurrentPriceDisplay => _currentPrice > 0 ? _currentPrice.ToString("N2") : "—";

    public string RealizedPnLDisplay   => _realizedPnL.ToString("+0.##;-0.##;0");
    public string UnrealizedPnLDisplay => _unrealizedPnL.ToString("+0.##;-0.##;0");
    public string TotalPnLDisplay      => _totalPnL.ToString("+0.##;-0.##;0");

    public string RealizedPnLColor   => Pnl.Color(_realizedPnL);
    public string UnrealizedPnLColor => Pnl.Color(_unrealizedPnL);
    public string TotalPnLColor      => Pnl.Color(_totalPnL);

    // Для расчёта ср. цены (накопительные)
    public decimal TotalBuyCost  { get; set; }
    /// <summary>
    /// These cumulative values are plain auto-properties that raise no notifications and are not
    /// read anywhere in this class.
    /// </summary>
    public decimal TotalBuyQty   { get; set; }
    public decimal TotalSellCost { get; set; }
    public decimal TotalSellQty  { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

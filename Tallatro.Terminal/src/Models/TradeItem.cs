using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tallatro.Connectors.Abstractions;

namespace Tallatro.Terminal.Models;

/// <summary>
/// Строка таблицы сделок.
/// </summary>
public sealed class TradeItem : INotifyPropertyChanged
{
    public DateTime Time          { get; init; }
    public string   Ticker        { get; init; } = string.Empty;
    public string   AccountId     { get; init; } = string.Empty;
    public string   ConnectorName { get; init; } = string.Empty;
    public bool     IsBuy         { get; init; }
    public bool     IsMaker       { get; init; }
    public decimal  Price         { get; init; }
    public decimal  Quantity      { get; init; }
    public decimal  Value         { get; init; }
    public decimal  Commission    { get; init; }

    private string _shortName = string.Empty;
    public string ShortName
    {
        get => _shortName;
        set { _shortName = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasShortName)); }
    }
    public bool HasShortName => !string.IsNullOrEmpty(_shortName);

    /// <summary>
    /// ToLocalTime treats a DateTime of Unspecified kind as UTC. The shown text has no year.
    /// </summary>
    public string TimeDisplay       => Time.ToLocalTime().ToString("dd.MM HH:mm:ss");
    public string DirectionText     => IsBuy ? "Покупка" : "Продажа";
    public string RoleText          => IsMaker ? "Мейкер" : "Тейкер";
    public string PriceDisplay      => Price.ToString("N2");
    /// <summary>
    /// Up to eight decimals are kept, with trailing zeros dropped and no group separator, so 1.50
    /// shows as "1.5".
    /// </summary>
    public string QuantityDisplay   => Quantity.ToString("0.########");
    public string ValueDisplay      => Value.ToString("N2");
    /// <summary>
    /// Negative commissions also show as a dash rather than a number.
    /// </summary>
    public string CommissionDisplay => Commission > 0 ? Commission.ToString("N2") : "—";

    /// <summary>
    /// Only Buy maps to IsBuy true, and any other direction value shows as a sale.
    /// </summary>
    public static TradeItem FromBrokerTrade(BrokerTrade trade) => new()
    {
        Time          = trade.Time,
        Ticker        = trade.Ticker,
        AccountId     = trade.AccountId,
        ConnectorName = trade.ConnectorName,
        IsBuy         = trade.Direction == TradeDirection.Buy,
        IsMaker       = trade.IsMaker,
        Price         = trade.Price,
        Quantity      = trade.Quantity,
        Value         = trade.Value,
        Commission    = trade.Commission,
    };

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

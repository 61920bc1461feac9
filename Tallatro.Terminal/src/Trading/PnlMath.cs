using Tallatro.Connectors.Abstractions;

namespace Tallatro.Terminal.Trading;

/// <summary>
/// Расчёты P&L по позициям.
/// Все общие формулы — в одном месте, чтобы вкладка «P&L по инструментам» и вкладка
/// «Позиции» считали по одним правилам.
/// </summary>
public static class PnlMath
{
    /// <summary>
    /// Нереализованный P&L: <c>(last − avg) × qty × point_value</c>.
    ///
    /// Правила:
    ///   • last берётся из <c>LastPrice</c>; если 0 — fall-back на <c>AveragePrice</c>
    ///     (тогда P&L = 0).
    ///   • point_value берётся из <c>PointValue</c>; если 0 — 1.
    ///   • qty знаковый (long > 0, short < 0).
    ///
    /// Возвращает 0, если last неизвестен либо количество равно 0.
    /// </summary>
    public static decimal Unrealized(BrokerPosition pos)
    {
        // Falling back to the average price makes last − avg zero, so a position with no quote
        // gives 0. Last stays at or below zero only when both prices are missing.
        var last = pos.LastPrice > 0 ? pos.LastPrice : pos.AveragePrice;
        // A zero or negative point value is treated as 1. Example: last 105, avg 100, qty −3, pv 0
        // gives (105 − 100) × −3 × 1 = −15.
        var pv = pos.PointValue > 0 ? pos.PointValue : 1m;
        if (pos.Quantity == 0 || last <= 0) return 0m;
        return (last - pos.AveragePrice) * pos.Quantity * pv;
    }

    /// <summary>
    /// Дневная переоценка позиции = (LastPrice − PrevClose) × qty × point_value.
    /// Если PrevClose отсутствует — fall-back на AveragePrice.
    /// </summary>
    public static decimal DailyUnrealized(BrokerPosition pos)
    {
        if (pos.Quantity == 0) return 0m;
        var last  = pos.LastPrice > 0 ? pos.LastPrice : pos.AveragePrice;
        // Without a PrevClose the result equals Unrealized. Example: last 52, prev close 50, qty
        // 10, pv 2 gives (52 − 50) × 10 × 2 = 40.
        var prior = pos.PrevClose > 0 ? pos.PrevClose : pos.AveragePrice;
        var pv    = pos.PointValue > 0 ? pos.PointValue : 1m;
        if (last <= 0) return 0m;
        return (last - prior) * pos.Quantity * pv;
    }
}

/// <summary>
/// Учёт позиции по последовательности сделок (по времени).
/// Реализованная часть считается от средней цены открытых лотов,
/// текущая знаковая позиция доступна в <see cref="CurrentQty"/>.
/// </summary>
public sealed class FifoLeg
{
    public decimal RealizedPnL    { get; private set; }    // без комиссий
    public decimal Commission     { get; private set; }    // суммарная
    public decimal CurrentQty     { get; private set; }    // знаковый остаток (long > 0, short < 0)

    private decimal _buyCost;   // сумма (price * qty) по открытым LONG-лотам
    private decimal _buyQty;    // суммарный объём открытых LONG-лотов

    private decimal _sellCost;  // сумма (price * qty) по лотам SHORT-лотов
    private decimal _sellQty;   // суммарный объём SHORT-лотов

    public void Apply(BrokerTrade trade)
    {
        // Комиссия по сделке накапливается отдельно от реализованного P&L.
        Commission += trade.Commission;

        var isBuy = trade.Direction == TradeDirection.Buy;
        var px    = trade.Price;
        var qty   = trade.Quantity;

        if (isBuy)
        {
            if (CurrentQty >= 0)
            {
                _buyCost += px * qty;
                _buyQty  += qty;
                CurrentQty += qty;
                return;
            }

            // Закрываем short-лоты по средней цене
            var toClose = Math.Min(qty, Math.Abs(CurrentQty));
            // Closing is priced at the average of the open short lots. Example: short 10 at avg
            // 100, buy 4 at 95 gives realized (100 − 95) × 4 = +20, leaving short 6 with cost 600.
            var avgShort = _sellQty > 0 ? _sellCost / _sellQty : 0m;
            // Реализованный P&L короткой позиции = (openAvg − closePx) × qty.
            RealizedPnL += (avgShort - px) * toClose;
            // Removing cost at the average price keeps the average of the remaining lots
            // unchanged.
            _sellCost -= avgShort * toClose;
            _sellQty  -= toClose;
            CurrentQty += toClose;

            // Остаток (если есть) открывает новый длинный лот
            var addedQty = qty - toClose;
            if (addedQty > 0)
            {
                // The position has flipped and the short side is now empty, so the new long
                // replaces the long totals rather than adding to them. Example: short 2, buy 5 at
                // 90 gives long 3 with cost 270.
                _buyCost = px * addedQty;
                _buyQty  = addedQty;
                CurrentQty += addedQty;
            }
            else if (CurrentQty == 0)
            {
                _sellCost = 0m;
                _sellQty  = 0m;
            }
        }
        else // Sell
        {
            if (CurrentQty <= 0)
            {
                _sellCost += px * qty;
                _sellQty  += qty;
                CurrentQty -= qty;
                return;
            }

            // long-лоты закрываются по средней цене
            var toClose = Math.Min(qty, CurrentQty);
            // If no long lots are recorded, the average is taken as 0, so the full sale price
            // counts as realized.
            var avgLong = _buyQty > 0 ? _buyCost / _buyQty : 0m;
            // Реализованный P&L long-позиции = (closePx − openAvg) × qty
            RealizedPnL += (px - avgLong) * toClose;
            _buyCost -= avgLong * toClose;
            _buyQty  -= toClose;
            CurrentQty -= toClose;
            // Zeroing on a flat position clears any residue left by the repeated divisions.
            if (CurrentQty == 0) { _buyCost = 0m; _buyQty = 0m; }

            var addedQty = qty - toClose;
            if (addedQty > 0)
            {
                // The same flip rule applies on the sell side: the remainder replaces the short
                // totals. Example: long 3, sell 5 at 110 gives short 2 with cost 220.
                _sellCost = px * addedQty;
                _sellQty  = addedQty;
                CurrentQty -= addedQty;
            }
        }
    }
}

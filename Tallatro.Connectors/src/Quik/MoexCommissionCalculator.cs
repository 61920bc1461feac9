using System;

namespace Tallatro.Connectors.Quik;

/// <summary>
/// Calculates MOEX exchange + broker commission for QUIK trades.
/// QUIK computes commission incorrectly for futures — this class replaces that calculation.
/// </summary>
public static class MoexCommissionCalculator
{
    /// <summary>
    /// Taker fill: bit 6 of the QUIK trade FLAGS.
    /// </summary>
    private const long TakerFlagBit = 64;

    /// <summary>
    /// Only bit 6 (value 64) is tested and other flag bits are ignored, so any fill without it
    /// counts as maker.
    /// </summary>
    public static bool IsTaker(long flags) => (flags & TakerFlagBit) != 0;
    public static bool IsMaker(long flags) => !IsTaker(flags);

    // ------------------------------------------------------------------ //
    //  Equities (TQBR / TQOB…) — rates from MOEX downloads/comissii.html
    // ------------------------------------------------------------------ //

    // Exchange taker trading fee (TQBR equities)
    private static readonly decimal EquityMoexTakerRate = 0.0003m;
    // Broker fee — applied to all turnover regardless of taker/maker
    private static readonly decimal EquityBrokerRate = 0.000009m;

    // Futures exchange taker rates as a fraction of trade value
    private static readonly decimal FutCommodity  = 0.0001320m; // BR, CR, NG, GD, SV, CU, PT, PD, SH, WH
    private static readonly decimal FutIndex      = 0.0000660m; // MX, RI, RV, BC
    private static readonly decimal FutCurrency   = 0.0000462m; // Si, Eu, CN, GB, HK
    private static readonly decimal FutEquity     = 0.0001980m; // equity futures
    private static readonly decimal FutInterest   = 0.0001650m; // OFZ, RF
    private static readonly decimal FutBrokerPerContract = 0.10m;
    private static readonly decimal MinCommission = 0.01m;

    /// <summary>
    /// Calculate commission for a trade. Returns commission in rubles (always positive).
    /// If QUIK provides a positive broker commission, use that as the override.
    /// </summary>
    /// <param name="classCode">QUIK class code (TQBR, SPBFUT, etc.)</param>
    /// <param name="ticker">Instrument ticker (e.g. BRN6)</param>
    /// <param name="valueRub">Trade value in rubles (price × qty; for futures = price × qty × lot_mult)</param>
    /// <param name="qty">Number of contracts / lots</param>
    /// <param name="tradeFlags">QUIK FLAGS bitmask from OnTrade callback</param>
    /// <param name="brokerCommFromQuik">QUIK-provided broker commission (often 0 for futures)</param>
    public static decimal Calculate(
        string classCode,
        string ticker,
        decimal valueRub,
        decimal qty,
        long tradeFlags,
        decimal brokerCommFromQuik)
    {
        // If QUIK gives a real value, trust it
        if (brokerCommFromQuik > 0)
            return brokerCommFromQuik;

        // Class codes match case-sensitively, and an unknown class yields zero commission rather
        // than an error.
        return classCode switch
        {
            "TQBR" or "TQOB" or "TQTF" or "TQIF" or "FQBR" => CalculateEquity(valueRub, tradeFlags),
            "SPBFUT" => CalculateFutures(ticker, valueRub, qty, tradeFlags),
            _ => 0m
        };
    }

    public static decimal CalculateEquity(decimal valueRub, long tradeFlags)
    {
        // A zero or negative value returns zero before the 0.01 floor can turn it into a charge.
        if (valueRub <= 0) return 0m;
        // Example: 100,000 RUB taker gives 30 exchange plus 0.9 broker, 30.9 in total; the same
        // trade as maker gives 0.9.
        decimal exchange = IsTaker(tradeFlags) ? valueRub * EquityMoexTakerRate : 0m;
        decimal broker = valueRub * EquityBrokerRate;
        decimal total = exchange + broker;
        // MOEX minimum: 0.01 RUB (in practice brokers round up to 0.01)
        return total > 0 ? Math.Max(total, MinCommission) : 0m;
    }

    public static decimal CalculateFutures(string ticker, decimal valueRub, decimal qty, long tradeFlags)
    {
        // A zero or negative value or quantity gives zero, so the per-contract broker fee is not
        // charged either.
        if (valueRub <= 0 || qty <= 0) return 0m;
        // The 0.01 floor applies to the exchange part only on taker fills. For example, 50 RUB ×
        // 0.000132 = 0.0066, which is raised to 0.01.
        decimal exchange = IsTaker(tradeFlags) ? Math.Max(valueRub * GetFuturesRate(ticker), MinCommission) : 0m;
        // The broker fee depends on quantity, not on value or side: 3 contracts cost 0.30.
        decimal broker = FutBrokerPerContract * qty;
        return exchange + broker;
    }

    public static decimal GetFuturesRate(string ticker)
    {
        // A null or empty ticker gets the commodity rate, the same as an unmatched ticker.
        if (string.IsNullOrEmpty(ticker)) return FutCommodity;
        // Upper-casing lets mixed-case tickers such as "Si" or "Eu" match the upper-case prefixes
        // below.
        var t = ticker.ToUpperInvariant();
        if (t.StartsWith("BR") || t.StartsWith("CR") || t.StartsWith("NG") ||
            t.StartsWith("GD") || t.StartsWith("SV") || t.StartsWith("CU") ||
            t.StartsWith("PT") || t.StartsWith("PD") || t.StartsWith("SH") || t.StartsWith("WH"))
            return FutCommodity;                        // 0.0132% — commodity
        if (t.StartsWith("MX") || t.StartsWith("RI") || t.StartsWith("RV"))
            return FutIndex;                            // 0.0066% — index
        if (t.StartsWith("BC"))
            return FutIndex;                            // 0.0066% — index
        // Checking for "SI" comes after the commodity prefixes. No earlier prefix overlaps it, so
        // the order of the groups only matters if a new prefix shares leading letters with
        // another.
        if (t.StartsWith("SI") || t.StartsWith("EU") || t.StartsWith("CN") || t.StartsWith("GB") || t.StartsWith("HK"))
            return FutCurrency;                         // 0.00462% — currency
        if (t.StartsWith("OFZ") || t.StartsWith("RF"))
            return FutInterest;                         // 0.0165% — interest rate
        // Equity futures
        if (t.StartsWith("SR") || t.StartsWith("GZ") || t.StartsWith("LK") ||
            t.StartsWith("GK") || t.StartsWith("RN") || t.StartsWith("YN") ||
            t.StartsWith("VB") || t.StartsWith("MG") || t.StartsWith("AL") ||
            t.StartsWith("TC") || t.StartsWith("AF") || t.StartsWith("PO") ||
            t.StartsWith("PL") || t.StartsWith("MM") || t.StartsWith("NL") ||
            t.StartsWith("CH") || t.StartsWith("FE") || t.StartsWith("TN") ||
            t.StartsWith("SN") || t.StartsWith("BS") || t.StartsWith("OZ") ||
            t.StartsWith("SM") || t.StartsWith("PI"))
            return FutEquity;                           // 0.0198% — equity/stock
        // Any unmatched ticker falls back to the commodity rate.
        return FutCommodity; // default
    }
}

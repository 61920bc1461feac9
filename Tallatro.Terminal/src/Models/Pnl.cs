namespace Tallatro.Terminal.Models;

/// <summary>
/// Хелперы форматирования знака прибыли/убытка для UI: возвращают
/// семантические цвета для вкладки «P&L по инструментам» и вкладки «Позиции».
/// Цвета — все в одном месте, чтобы обе вкладки не расходились.
/// </summary>
public static class Pnl
{
    /// <summary>
    /// These are hex colour strings for UI bindings. Both tabs read them from here, so a change
    /// applies to both.
    /// </summary>
    public const string Positive = "#30D97A"; // зелёный
    public const string Negative = "#F45151"; // красный
    public const string Neutral  = "#8E9BB5"; // muted slate

    /// <summary>
    /// Only an exact zero maps to Neutral; any tiny nonzero amount is coloured.
    /// </summary>
    public static string Color(decimal value) =>
        value > 0 ? Positive :
        value < 0 ? Negative : Neutral;

    /// <summary>Знаковое форматирование: "+1234.5" / "-1234" / "0".</summary>
    public static string Format(decimal value) =>
        value.ToString("+0.##;-0.##;0");
}

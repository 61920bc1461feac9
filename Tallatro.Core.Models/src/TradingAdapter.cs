namespace Tallatro.Core.Models;

/// <summary>
/// Plain entity keyed by int, with an empty default Name.
/// </summary>
public class TradingAdapter
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

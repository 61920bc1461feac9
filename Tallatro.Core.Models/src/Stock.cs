namespace Tallatro.Core.Models;

/// <summary>
/// Plain entity. Name is empty rather than null until set.
/// </summary>
public class Stock
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

namespace Tallatro.Core.Models;

/// <summary>
/// Plain entity with an integer Id and a non-null default Name.
/// </summary>
public class Currency
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

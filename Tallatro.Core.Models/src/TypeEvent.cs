namespace Tallatro.Core.Models;

/// <summary>
/// Plain entity. It pairs an integer Id with a Name defaulting to empty.
/// </summary>
public class TypeEvent
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

namespace Tallatro.Core.Models;

/// <summary>
/// Plain entity: an integer key and a name that defaults to empty.
/// </summary>
public class Board
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

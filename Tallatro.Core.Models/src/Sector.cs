namespace Tallatro.Core.Models;

/// <summary>
/// Plain entity. Its Name defaults to an empty string.
/// </summary>
public class Sector
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

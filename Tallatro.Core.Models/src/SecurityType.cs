namespace Tallatro.Core.Models;

/// <summary>
/// Plain entity: integer key, and a Name initialised to empty.
/// </summary>
public class SecurityType
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

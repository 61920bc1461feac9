namespace Tallatro.Shared.DTOs.Sectors;

public class SectorDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// Create and update carry only Name. An Id is never sent in these bodies.
/// </summary>
public class SectorCreateDto
{
    public string Name { get; set; } = "";
}

public class SectorUpdateDto
{
    public string Name { get; set; } = "";
}

namespace Tallatro.Shared.DTOs.SecurityTypes;

public class SecurityTypeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// Create and update send only Name. The Id stays on SecurityTypeDto.
/// </summary>
public class SecurityTypeCreateDto
{
    public string Name { get; set; } = "";
}

public class SecurityTypeUpdateDto
{
    public string Name { get; set; } = "";
}

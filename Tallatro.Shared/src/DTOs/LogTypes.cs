namespace Tallatro.Shared.DTOs.LogTypes;

public class LogTypeDto
{
    /// <summary>
    /// Id is a short here, unlike the int keys of most other DTOs.
    /// </summary>
    public short Id { get; set; }
    public string Name { get; set; } = "";
}

public class LogTypeCreateDto
{
    public string Name { get; set; } = "";
}

public class LogTypeUpdateDto
{
    public string Name { get; set; } = "";
}

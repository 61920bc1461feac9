namespace Tallatro.Shared.DTOs.Boards;

public class BoardDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// The create and update shapes carry no Id. Only BoardDto exposes it.
/// </summary>
public class BoardCreateDto
{
    public string Name { get; set; } = "";
}

public class BoardUpdateDto
{
    public string Name { get; set; } = "";
}

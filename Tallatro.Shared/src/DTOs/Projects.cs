namespace Tallatro.Shared.DTOs.Projects;

public class ProjectDto
{
    /// <summary>
    /// Id is a short, like LogTypeDto rather than the int-keyed DTOs.
    /// </summary>
    public short Id { get; set; }
    public string Name { get; set; } = "";
}

public class ProjectCreateDto
{
    public string Name { get; set; } = "";
}

public class ProjectUpdateDto
{
    public string Name { get; set; } = "";
}

namespace Tallatro.Shared.DTOs.Logging;

public class LogEventReadDto
{
    /// <summary>
    /// The read side uses a long Id. LogEventDto carries no Id at all.
    /// </summary>
    public long Id { get; set; }
    public string Name { get; set; } = "";
}

public class LogEventDto
{
    public string Name { get; set; } = "";
}

namespace Tallatro.Shared.DTOs.Events;

public class EventDto
{
    public int Id { get; set; }
    public string Text { get; set; } = "";
    public DateTime Date { get; set; }
    public string Link { get; set; } = "";
    /// <summary>
    /// Refers to its TypeEventDto by Id rather than embedding it.
    /// </summary>
    public int TypeEventId { get; set; }
    /// <summary>
    /// The timestamps exist only on the read DTO. The create and update shapes omit them.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class EventCreateDto
{
    public string Text { get; set; } = "";
    public DateTime Date { get; set; }
    public string Link { get; set; } = "";
    public int TypeEventId { get; set; }
}

public class EventUpdateDto
{
    public string Text { get; set; } = "";
    public DateTime Date { get; set; }
    public string Link { get; set; } = "";
    public int TypeEventId { get; set; }
}

/// <summary>
/// Declares no members, so it serializes as an empty object.
/// </summary>
public class EventUpsertByInnDto
{
}

public class TypeEventDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public class TypeEventCreateDto
{
    public string Name { get; set; } = "";
}

public class TypeEventUpdateDto
{
    public string Name { get; set; } = "";
}

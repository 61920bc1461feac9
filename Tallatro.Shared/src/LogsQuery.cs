/*
 * PageQuery record extended with optional, nullable log criteria: a channel, project and type
 * codes, a From/To time pair and an exception flag.
 */
using Tallatro.Shared.Logging;

namespace Tallatro.Shared.Queries;

public record LogsQuery : PageQuery
{
    public LogChannel? Channel { get; set; }
    public string? ProjectCode { get; set; }
    public string? TypeCode { get; set; }
    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
    public bool? HasException { get; set; }
}

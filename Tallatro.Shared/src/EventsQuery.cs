namespace Tallatro.Shared.Queries;

/// <summary>
/// Adds no members. Its paging defaults come from PageQuery.
/// </summary>
public record EventsQuery : PageQuery;

namespace Tallatro.Shared.Queries;

public record PageQuery
{
    /// <summary>
    /// Page starts at 1, so page numbers are one-based: page 2 with size 50 covers items 51 to 100.
    /// </summary>
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 50;
}

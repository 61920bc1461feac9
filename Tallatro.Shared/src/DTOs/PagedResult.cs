namespace Tallatro.Shared.DTOs;

public class PagedResult<T>
{
    /// <summary>
    /// Items defaults to an empty list, so an empty page needs no null check.
    /// </summary>
    public List<T> Items { get; set; } = [];
    public int TotalCount { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}

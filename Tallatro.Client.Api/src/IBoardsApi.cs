/*
 * Refit client for boards that combines the shared CRUD and paged reads with an extra unpaged
 * listing.
 */
using Refit;
using Tallatro.Client.Api.Base;
using Tallatro.Shared.DTOs.Boards;
using Tallatro.Shared.Queries;

namespace Tallatro.Client.Api;

public interface IBoardsApi :
    ICrudApi<BoardDto, int, BoardCreateDto, BoardUpdateDto>,
    IPageableReadApi<BoardDto, PageQuery>
{
    /// <summary>
    /// Returns every board in one list, without paging.
    /// </summary>
    [Get("/all")]
    Task<List<BoardDto>> GetAllListAsync();
}

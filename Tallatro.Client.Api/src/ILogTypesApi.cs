/*
 * Refit client for log types, keyed by short ids, with CRUD, paged reads and a full listing.
 */
using Refit;
using Tallatro.Client.Api.Base;
using Tallatro.Shared.DTOs.LogTypes;
using Tallatro.Shared.Queries;

namespace Tallatro.Client.Api;

public interface ILogTypesApi :
    ICrudApi<LogTypeDto, short, LogTypeCreateDto, LogTypeUpdateDto>,
    IPageableReadApi<LogTypeDto, PageQuery>
{
    [Get("/all")]
    Task<List<LogTypeDto>> GetAllListAsync();
}

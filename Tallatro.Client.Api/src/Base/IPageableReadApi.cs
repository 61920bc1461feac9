/*
 * Refit contract for one paged read; Refit flattens the query object's properties into
 * query-string parameters.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.Queries;
using System.Threading.Tasks;

namespace Tallatro.Client.Api.Base;

public interface IPageableReadApi<TReadDto, TQuery>
{
    [Get("/")]
    Task<PagedResult<TReadDto>> GetAsync([Query] TQuery query);
}

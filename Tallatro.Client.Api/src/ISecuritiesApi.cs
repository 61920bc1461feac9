/*
 * Refit contract for securities that combines CRUD, a paged read and a full list, and adds a bulk
 * import.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Securities;
using Tallatro.Shared.Queries;
using Tallatro.Client.Api.Base;
using Tallatro.Shared.DTOs.Securities.Import;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Tallatro.Client.Api;
public interface ISecuritiesApi :
    ICrudApi<SecurityDto, int, SecurityCreateDto, SecurityUpdateDto>,
    IReadOnlyApi<SecurityDto, int>,
    IPageableReadApi<SecurityDto, PageQuery>
{
    [Get("/all")]
    Task<List<SecurityDto>> GetAllListAsync();

    /// <summary>
    /// Because the result is wrapped in Refit's ApiResponse, the caller reads the status and any
    /// error from it instead of catching an exception.
    /// </summary>
    [Post("/import")]
    Task<ApiResponse<object>> ImportAsync([Body] ImportSecuritiesRequest body);
}

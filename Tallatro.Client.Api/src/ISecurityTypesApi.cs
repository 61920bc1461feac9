/*
 * Refit contract for security types that combines int-keyed CRUD, a paged query read and an
 * unpaged list.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.SecurityTypes;
using Tallatro.Shared.Queries;
using Tallatro.Client.Api.Base;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Tallatro.Client.Api;
public interface ISecurityTypesApi :
    ICrudApi<SecurityTypeDto, int, SecurityTypeCreateDto, SecurityTypeUpdateDto>,
    IReadOnlyApi<SecurityTypeDto, int>,
    IPageableReadApi<SecurityTypeDto, PageQuery>
{
    /// <summary>
    /// The /all route returns every security type at once, without paging.
    /// </summary>
    [Get("/all")]
    Task<List<SecurityTypeDto>> GetAllListAsync();
}

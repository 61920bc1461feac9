/*
 * Refit contract for sectors that combines int-keyed CRUD, a paged query read and an unpaged full
 * list.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Sectors;
using Tallatro.Shared.Queries;
using Tallatro.Client.Api.Base;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tallatro.Client.Api;
public interface ISectorsApi :
    ICrudApi<SectorDto, int, SectorCreateDto, SectorUpdateDto>,
    IReadOnlyApi<SectorDto, int>,
    IPageableReadApi<SectorDto, PageQuery>
{
    /// <summary>
    /// Returns every sector as a plain list, with no paging wrapper.
    /// </summary>
    [Get("/all")]
    Task<List<SectorDto>> GetAllListAsync();
}

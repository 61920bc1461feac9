/*
 * Refit contract for event types that combines int-keyed CRUD, a paged query read and an unpaged
 * list.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Events;
using Tallatro.Shared.Queries;
using Tallatro.Client.Api.Base;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tallatro.Client.Api;
public interface ITypeEventsApi :
    ICrudApi<TypeEventDto, int, TypeEventCreateDto, TypeEventUpdateDto>,
    IReadOnlyApi<TypeEventDto, int>,
    IPageableReadApi<TypeEventDto, PageQuery>
{
    /// <summary>
    /// Returns every event type as a plain list, with no paging.
    /// </summary>
    [Get("/all")]
    Task<List<TypeEventDto>> GetAllListAsync();
}

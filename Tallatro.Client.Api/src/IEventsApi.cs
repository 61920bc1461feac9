/*
 * Refit client for events in which CRUD and single-item reads come from the base interfaces, while
 * paging takes EventsQuery directly.
 */
using Refit;
using Tallatro.Client.Api.Base;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Events;
using Tallatro.Shared.Queries;

namespace Tallatro.Client.Api;

public interface IEventsApi :
    ICrudApi<EventDto, int, EventCreateDto, EventUpdateDto>,
    IReadOnlyApi<EventDto, int>
{
    [Get("/")]
    Task<PagedResult<EventDto>> GetAsync([Query] EventsQuery query);

    [Get("/all")]
    Task<List<EventDto>> GetAllListAsync();

    /// <summary>
    /// Posts one upsert request keyed by INNs, and the optional token lets callers cancel the HTTP
    /// call.
    /// </summary>
    [Post("/upsert-by-inns")]
    Task UpsertByInnsAsync([Body] EventUpsertByInnDto dto, CancellationToken cancellationToken = default);
}

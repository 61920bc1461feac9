/*
 * Refit client for logs where reads are paged and filtered by LogsQuery and writes go out as one
 * batch.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Logging;
using Tallatro.Shared.Queries;

namespace Tallatro.Client.Api;

public interface ILogsApi
{
    [Get("/")]
    Task<PagedResult<LogEventReadDto>> GetAsync([Query] LogsQuery query);

    /// <summary>
    /// Sends the whole batch in a single request body.
    /// </summary>
    [Post("/bulk")]
    Task BulkWriteAsync([Body] IReadOnlyList<LogEventDto> batch);
}

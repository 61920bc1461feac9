/*
 * Read-only Refit client for robot daily results, offering paged filtered queries and lookup by
 * long id.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Trading;
using Tallatro.Shared.Queries;

namespace Tallatro.Client.Api;

public interface IRobotDailyResultsApi
{
    /// <summary>
    /// The empty route targets the base path, and the nullable filters go out as query parameters,
    /// with null ones left off.
    /// </summary>
    [Get("")]
    Task<PagedResult<RobotDailyResultDto>> GetPagedAsync(
        [Query] PageQuery query,
        int? robotId = null,
        int? accountId = null,
        int? securityId = null,
        DateTime? from = null,
        DateTime? to = null);

    [Get("/{id}")]
    Task<RobotDailyResultDto> GetByIdAsync(long id);
}

/*
 * Refit contract for robot instrument settings: inherited CRUD keyed by int id, plus a filtered,
 * paged listing.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Trading;
using Tallatro.Client.Api.Base;
using Tallatro.Shared.Queries;

namespace Tallatro.Client.Api;

public interface IRobotInstrumentSettingsApi :
    ICrudApi<RobotInstrumentSettingDto, int, RobotInstrumentSettingCreateDto, RobotInstrumentSettingUpdateDto>
{
    /// <summary>
    /// Refit leaves null filters out of the query string, so passing none of the three returns
    /// unfiltered pages.
    /// </summary>
    [Get("")]
    Task<PagedResult<RobotInstrumentSettingDto>> GetPagedAsync(
        [Query] PageQuery query,
        int? robotId = null,
        int? accountId = null,
        int? securityId = null);
}

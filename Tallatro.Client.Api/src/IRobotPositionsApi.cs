/*
 * Read-only Refit contract for robot positions, with a paged listing filtered by robot, account or
 * security.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Trading;
using Tallatro.Shared.Queries;
using System.Threading.Tasks;

namespace Tallatro.Client.Api
{
    public interface IRobotPositionsApi
    {
        [Get("")]
        Task<PagedResult<RobotPositionDto>> GetPagedAsync(
            [Query] PageQuery query,
            int? robotId = null,
            int? accountId = null,
            int? securityId = null);

        /// <summary>
        /// Positions are keyed by a long id, unlike the int-keyed CRUD resources.
        /// </summary>
        [Get("/{id}")]
        Task<RobotPositionDto> GetByIdAsync(long id);
    }
}

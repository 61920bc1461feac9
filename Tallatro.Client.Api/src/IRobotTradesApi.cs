/*
 * Read-only Refit contract for robot trades: a filtered, paged listing and a single lookup by long
 * id.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Trading;
using Tallatro.Shared.Queries;
using System.Threading.Tasks;

namespace Tallatro.Client.Api
{
    public interface IRobotTradesApi
    {
        /// <summary>
        /// An optional from/to time window joins the robot, account and security filters, and each
        /// null filter is omitted from the query.
        /// </summary>
        [Get("")]
        Task<PagedResult<RobotTradeDto>> GetPagedAsync(
            [Query] PageQuery query,
            int? robotId = null,
            int? accountId = null,
            int? securityId = null,
            DateTime? from = null,
            DateTime? to = null);

        [Get("/{id}")]
        Task<RobotTradeDto> GetByIdAsync(long id);
    }
}

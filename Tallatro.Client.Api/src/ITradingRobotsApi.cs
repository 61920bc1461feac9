/*
 * Refit contract for trading robots that combines int-keyed CRUD, a paged query read and a full
 * list.
 */
using Refit;
using Tallatro.Shared.DTOs.Trading;
using Tallatro.Shared.Queries;
using Tallatro.Client.Api.Base;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tallatro.Client.Api;

public interface ITradingRobotsApi :
        ICrudApi<TradingRobotDto, int, TradingRobotCreateDto, TradingRobotUpdateDto>,
        IReadOnlyApi<TradingRobotDto, int>,
        IPageableReadApi<TradingRobotDto, PageQuery>
{
    /// <summary>
    /// The /all route returns every robot at once, without paging.
    /// </summary>
    [Get("/all")]
    Task<List<TradingRobotDto>> GetAllListAsync();
}

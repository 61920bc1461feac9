/*
 * Refit contract for stocks that combines int-keyed CRUD, a paged query read and an unpaged list.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Stocks;
using Tallatro.Shared.Queries;
using Tallatro.Client.Api.Base;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tallatro.Client.Api;
public interface IStocksApi :
    ICrudApi<StockDto, int, StockCreateDto, StockUpdateDto>,
    IReadOnlyApi<StockDto, int>,
    IPageableReadApi<StockDto, PageQuery>
{
    /// <summary>
    /// Returns every stock as a plain list, with no paging wrapper.
    /// </summary>
    [Get("/all")]
    Task<List<StockDto>> GetAllListAsync();
}

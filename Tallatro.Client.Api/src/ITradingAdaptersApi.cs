using Refit;
using Tallatro.Shared.DTOs.Trading;

namespace Tallatro.Client.Api;

public interface ITradingAdaptersApi
{
    [Get("/")]
    Task<List<TradingAdapterDto>> GetAllAsync();
}

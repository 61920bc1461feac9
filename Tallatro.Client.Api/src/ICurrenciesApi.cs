/*
 * Read-only Refit client that fetches the whole currency list in one call.
 */
using Refit;
using Tallatro.Shared.DTOs.Trading;

namespace Tallatro.Client.Api;

public interface ICurrenciesApi
{
    [Get("/all")]
    Task<List<CurrencyDto>> GetAllAsync();
}

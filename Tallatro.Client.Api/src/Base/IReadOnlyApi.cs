/*
 * Refit read contract that lists everything at the base route or fetches one item by id.
 */
using Refit;

namespace Tallatro.Client.Api.Base;

public interface IReadOnlyApi<TReadDto, TId>
{
    [Get("/")] Task<List<TReadDto>> GetAllAsync();
    [Get("/{id}")] Task<TReadDto> GetByIdAsync(TId id);
}

/*
 * Refit contract that adds create, update and delete calls, keyed by id, to the inherited read
 * endpoints.
 */
using Refit;

namespace Tallatro.Client.Api.Base;

public interface ICrudApi<TReadDto, TId, TCreateDto, TUpdateDto>
    : IReadOnlyApi<TReadDto, TId>
{
    [Post("/")] Task<TReadDto> CreateAsync([Body] TCreateDto dto);
    [Put("/{id}")] Task UpdateAsync(TId id, [Body] TUpdateDto dto);
    [Delete("/{id}")] Task DeleteAsync(TId id);
}

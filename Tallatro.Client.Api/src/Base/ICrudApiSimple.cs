/*
 * Refit CRUD contract where one DTO type serves reads, creates and updates alike.
 */
using Refit;

namespace Tallatro.Client.Api.Base;

public interface ICrudApiSimple<TDto, TId>
{
    [Get("/")] Task<List<TDto>> GetAllAsync();
    [Get("/{id}")] Task<TDto> GetByIdAsync(TId id);
    [Post("/")] Task<TDto> CreateAsync([Body] TDto dto);
    [Put("/{id}")] Task UpdateAsync(TId id, [Body] TDto dto);
    [Delete("/{id}")] Task DeleteAsync(TId id);
}

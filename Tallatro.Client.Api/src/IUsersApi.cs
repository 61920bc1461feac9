/*
 * Refit client for users that adds a full list and a password change to the base CRUD and paged
 * reads.
 */
using Refit;
using Tallatro.Client.Api.Base;
using Tallatro.Shared.DTOs.Users;
using Tallatro.Shared.Queries;

namespace Tallatro.Client.Api;

public interface IUsersApi :
    ICrudApi<UserDto, int, CreateUserDto, UpdateUserDto>,
    IPageableReadApi<UserDto, PageQuery>
{
    [Get("/all")]
    Task<List<UserDto>> GetAllListAsync();

    /// <summary>
    /// The id fills the route segment while the DTO goes in the body.
    /// </summary>
    [Post("/{id}/change-password")]
    Task ChangePasswordAsync(int id, [Body] ChangePasswordDto dto);
}

/*
 * Refit client for the authentication endpoints: login and register return a TokenResponse,
 * refresh exchanges a RefreshRequest for a new one, and logout sends it back.
 */
using Refit;
using Tallatro.Shared.DTOs.Auth;

namespace Tallatro.Client.Api;

public interface IAuthApi
{
    [Post("/login")]
    Task<TokenResponse> LoginAsync([Body] LoginRequest request);

    [Post("/register")]
    Task<TokenResponse> RegisterAsync([Body] RegisterRequest request);

    [Post("/refresh")]
    Task<TokenResponse> RefreshAsync([Body] RefreshRequest request);

    /// <summary>
    /// Logout reuses the refresh request body and expects no content back.
    /// </summary>
    [Post("/logout")]
    Task LogoutAsync([Body] RefreshRequest request);
}

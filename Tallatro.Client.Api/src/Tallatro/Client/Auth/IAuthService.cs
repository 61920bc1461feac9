/*
 * Authentication contract: login, registration and refresh return tokens, logout ends the session,
 * and validity is checked synchronously.
 */
using Tallatro.Shared.DTOs.Auth;

namespace Tallatro.Client.Auth;
public interface IAuthService
{
    Task<TokenResponse> LoginAsync(string login, string password, bool remember);
    Task<TokenResponse> RegisterAsync(string userName, string email, string password);
    /// <summary>
    /// May return null instead of tokens.
    /// </summary>
    Task<TokenResponse?> TryRefreshAsync();
    Task LogoutAsync();
    bool IsTokenValid();
}

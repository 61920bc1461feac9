using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Refit;
using Tallatro.Client.Api;
using Tallatro.Shared.DTOs.Auth;

namespace Tallatro.Client.Auth;

public sealed class AuthService(IAuthApi api, ITokenStore tokenStore, IOptions<AuthAccessOptions> access) : IAuthService
{
    public async Task<TokenResponse> LoginAsync(string login, string password, bool remember)
        => await AcceptAsync(await api.LoginAsync(new LoginRequest(login, password, remember)));

    public async Task<TokenResponse> RegisterAsync(string userName, string email, string password)
        => await AcceptAsync(await api.RegisterAsync(new RegisterRequest(userName, email, password)));

    public async Task<TokenResponse?> TryRefreshAsync()
    {
        if (tokenStore.Current?.RefreshToken is not { Length: > 0 } refreshToken) return null;
        try
        {
            return await AcceptAsync(await api.RefreshAsync(new RefreshRequest(refreshToken)));
        }
        catch (ApiException)
        {
            return null;
        }
    }

    /// <summary>
    /// The store is cleared even when the server call fails.
    /// </summary>
    public async Task LogoutAsync()
    {
        try
        {
            if (tokenStore.Current?.RefreshToken is { Length: > 0 } refreshToken)
                await api.LogoutAsync(new RefreshRequest(refreshToken));
        }
        finally
        {
            await tokenStore.ClearAsync();
        }
    }

    public bool IsTokenValid()
        => ReadPayload(tokenStore.Current?.AccessToken) is { } payload
           && payload.TryGetProperty("exp", out var exp) && exp.TryGetInt64(out var seconds)
           && DateTimeOffset.FromUnixTimeSeconds(seconds) > DateTimeOffset.UtcNow;

    private async Task<TokenResponse> AcceptAsync(TokenResponse tokens)
    {
        var roles = Roles(ReadPayload(tokens.AccessToken));
        if (access.Value.RequiredRoles.Except(roles).Any())
            throw new HttpRequestException("Нет требуемой роли.", null, HttpStatusCode.Forbidden);
        await tokenStore.SaveAsync(tokens);
        return tokens;
    }

    /// <summary>
    /// Roles come as one string or an array, under the short or the long claim name.
    /// </summary>
    private static HashSet<string> Roles(JsonElement? payload)
    {
        var roles = new HashSet<string>();
        foreach (var name in new[] { "role", "http://schemas.microsoft.com/ws/2008/06/identity/claims/role" })
            if (payload is { } p && p.TryGetProperty(name, out var v))
                roles.UnionWith(v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(r => r.GetString() ?? "") : [v.GetString() ?? ""]);
        return roles;
    }

    /// <summary>
    /// The JWT payload, read without checking the signature; null for anything not JWT-shaped.
    /// </summary>
    public static JsonElement? ReadPayload(string? jwt)
    {
        var parts = jwt?.Split('.');
        if (parts is not { Length: 3 }) return null;
        try
        {
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload))).RootElement;
        }
        catch
        {
            return null;
        }
    }
}

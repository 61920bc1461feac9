/*
 * Drives the client's sign-in code (IAuthService, ITokenStore and the Refit APIs) against the
 * server behind the shared ServerStandIn fixture, and each test builds its own service provider
 * and signs in through the fixture. The tests check that a login with its third argument true can
 * be loaded by a second provider, and that a refused login leaves the store untouched. They check
 * that refresh swaps the stored pair or yields null, and that logout clears the held and saved
 * copies and revokes the refresh token on the server. A last test stores hand-made tokens to check
 * expiry and a required role.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Refit;
using Tallatro.Client.Api;
using Tallatro.Client.Auth;
using Tallatro.Shared.DTOs.Auth;
using Xunit;

namespace Tallatro.Tests;

/// <summary>
/// Sharing the collection named by ServerStandIn.Name makes xUnit run these tests one after another
/// with the other classes in it, never in parallel with them.
/// </summary>
[Collection(ServerStandIn.Name)]
public class AuthTests(ServerStandIn server)
{
    [Fact]
    public async Task Login_SavesTokens_NextStartLoadsThemAndTokenIsValid()
    {
        using var sp = server.BuildServices();
        var login = await server.SignInNewUserAsync(sp);
        // Logging out first means the tokens checked below can only come from the login on the
        // next line.
        await sp.GetRequiredService<IAuthService>().LogoutAsync();

        var tokens = await sp.GetRequiredService<IAuthService>().LoginAsync(login, ServerStandIn.Password, true);

        // A second provider from the same fixture stands for the next start: the pair must come
        // back through LoadAsync and match the refresh token the login returned.
        using var next = server.BuildServices();
        var loaded = await next.GetRequiredService<ITokenStore>().LoadAsync();
        Assert.Equal(tokens.RefreshToken, loaded?.RefreshToken);
        Assert.True(next.GetRequiredService<IAuthService>().IsTokenValid());
    }

    [Fact]
    public async Task WrongPassword_Fails401_StoreUntouched()
    {
        using var sp = server.BuildServices();
        var login = await server.SignInNewUserAsync(sp);
        var store = sp.GetRequiredService<ITokenStore>();
        // Assert.Same below checks identity, so even writing an equal copy of the tokens back into
        // the store would fail the test.
        var before = store.Current;

        // The server's 401 reaches the caller as Refit's ApiException, so LoginAsync has to let it
        // propagate rather than catch it.
        var ex = await Assert.ThrowsAsync<ApiException>(() =>
            sp.GetRequiredService<IAuthService>().LoginAsync(login, "wrong-password", false));

        Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
        Assert.Same(before, store.Current);
    }

    [Fact]
    public async Task TryRefresh_ReplacesTokens_NullWhenRefusedOrMissing()
    {
        using var sp = server.BuildServices();
        var auth = sp.GetRequiredService<IAuthService>();
        var store = sp.GetRequiredService<ITokenStore>();
        await server.SignInNewUserAsync(sp);
        // Captured before the refresh, because the refresh replaces the store's current pair.
        var old = store.Current!;

        var fresh = await auth.TryRefreshAsync();

        Assert.NotNull(fresh);
        Assert.NotEqual(old.RefreshToken, fresh.RefreshToken);
        // The new pair must be the very object the store now holds, not just an equal one.
        Assert.Same(fresh, store.Current);

        await store.SaveAsync(old); // its refresh token was used up by the refresh
        // The restored pair's refresh token is no longer accepted, and TryRefreshAsync must answer
        // null instead of throwing.
        Assert.Null(await auth.TryRefreshAsync());
        await store.ClearAsync();
        // With the store empty the result must be null as well.
        Assert.Null(await auth.TryRefreshAsync());
    }

    [Fact]
    public async Task Logout_ClearsStore_OldRefreshTokenRefused()
    {
        using var sp = server.BuildServices();
        await server.SignInNewUserAsync(sp);
        // Read before logout, since LogoutAsync empties the store.
        var refreshToken = sp.GetRequiredService<ITokenStore>().Current!.RefreshToken;

        await sp.GetRequiredService<IAuthService>().LogoutAsync();

        Assert.Null(sp.GetRequiredService<ITokenStore>().Current);
        using var next = server.BuildServices();
        Assert.Null(await next.GetRequiredService<ITokenStore>().LoadAsync());
        // Calling IAuthApi directly with the old token shows logout revoked it on the server as
        // well as dropping it locally.
        Assert.Null(await RefreshWith(sp, refreshToken));
    }

    [Fact]
    public async Task AuthRequiredClient_LetInWithBearerOnly()
    {
        using var sp = server.BuildServices();
        var api = sp.GetRequiredService<IConnectorCredentialsApi>();
        await sp.GetRequiredService<ITokenStore>().ClearAsync();

        // With nothing stored the protected call is refused with 401.
        var ex = await Assert.ThrowsAsync<ApiException>(api.GetAllAsync);
        Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);

        await server.SignInNewUserAsync(sp);
        // The same api instance now succeeds, so it picks up the token at call time; the just
        // signed-in user is expected to have no credentials yet.
        Assert.Empty(await api.GetAllAsync());
    }

    [Fact]
    public async Task TokenValidity_FollowsExpiry_AndMissingRequiredRoleIsRefused()
    {
        // Requiring the Admin role makes the sign-in at the end fail with 403, because the token
        // it gets lacks that role.
        using var sp = server.BuildServices(s => s.Configure<AuthAccessOptions>(o => o.RequiredRoles = ["Admin"]));
        var store = sp.GetRequiredService<ITokenStore>();
        var auth = sp.GetRequiredService<IAuthService>();

        // An exp of 1000000000 Unix seconds is long past, so the token must be judged invalid;
        // five minutes ahead it must be valid.
        await store.SaveAsync(new TokenResponse { AccessToken = Jwt("""{"exp":1000000000}""") });
        Assert.False(auth.IsTokenValid());
        await store.SaveAsync(new TokenResponse { AccessToken = Jwt($$"""{"exp":{{DateTimeOffset.UtcNow.AddMinutes(5).ToUnixTimeSeconds()}}}""") });
        Assert.True(auth.IsTokenValid());

        await store.ClearAsync();
        // The refused sign-in surfaces as HttpRequestException and must leave the store empty, so
        // a token without the role is never kept.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => server.SignInNewUserAsync(sp));
        Assert.Equal(HttpStatusCode.Forbidden, ex.StatusCode);
        Assert.Null(store.Current);
    }

    /// <summary>
    /// Payload in base64url (padding trimmed, '+' and '/' replaced by '-' and '_') between a fixed
    /// header and a literal sig part; IsTokenValid accepting it shows the client checks exp, not
    /// the signature.
    /// </summary>
    private static string Jwt(string payload)
        => "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".sig";

    /// <summary>The server's answer to a refresh with this token, or null when it refuses it.</summary>
    private static async Task<TokenResponse?> RefreshWith(IServiceProvider sp, string refreshToken)
    {
        // Goes to IAuthApi directly, past IAuthService and the store; only a 401 becomes null, and
        // any other failure still fails the test.
        try { return await sp.GetRequiredService<IAuthApi>().RefreshAsync(new RefreshRequest(refreshToken)); }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.Unauthorized) { return null; }
    }
}

// Plain stand-in for the Tallatro API server's sign-in: HS256 JWT-shaped access tokens with a key
// made at start, and refresh tokens kept in memory until used or revoked.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Tallatro.Shared.DTOs.Auth;

namespace Tallatro.ServerStandIn;

internal sealed class Tokens
{
    private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(30);
    private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);
    private readonly Dictionary<string, int> _refresh = [];

    /// <summary>
    /// Claims: sub and nameid (user id), unique_name (login), role, exp. Callers hold the state lock.
    /// </summary>
    public TokenResponse Issue(User user)
    {
        var head = Base64Url.EncodeToString("""{"alg":"HS256","typ":"JWT"}"""u8);
        var body = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
        {
            ["sub"] = user.Id.ToString(),
            ["nameid"] = user.Id.ToString(),
            ["unique_name"] = user.UserName,
            ["role"] = new[] { "User" },
            ["exp"] = DateTimeOffset.UtcNow.Add(Lifetime).ToUnixTimeSeconds(),
            ["jti"] = Guid.NewGuid().ToString("N"),
        }));
        var refresh = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        _refresh[refresh] = user.Id;
        return new TokenResponse { AccessToken = $"{head}.{body}.{Sign(head, body)}", RefreshToken = refresh };
    }

    /// <summary>
    /// Removes the refresh token; returns its user's id, or null when it was not live.
    /// </summary>
    public int? Revoke(string refreshToken)
        => _refresh.Remove(refreshToken, out var userId) ? userId : null;

    /// <summary>
    /// The user id of a well-signed, unexpired "Bearer" access token; otherwise null.
    /// </summary>
    public int? UserId(string authorization)
    {
        var parts = authorization.StartsWith("Bearer ") ? authorization[7..].Split('.') : [];
        if (parts.Length != 3 || parts[2] != Sign(parts[0], parts[1])) return null;
        var payload = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1])).RootElement;
        return DateTimeOffset.FromUnixTimeSeconds(payload.GetProperty("exp").GetInt64()) > DateTimeOffset.UtcNow
            ? int.Parse(payload.GetProperty("sub").GetString()!)
            : null;
    }

    private string Sign(string head, string body)
        => Base64Url.EncodeToString(HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes($"{head}.{body}")));
}

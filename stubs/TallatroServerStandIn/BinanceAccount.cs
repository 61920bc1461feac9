// Plain stand-in for Binance's signed account call (GET /api/v3/account), which the Binance
// connector makes; accounts, keys and balances come from the seed file.
using System.Security.Cryptography;
using System.Text;

namespace Tallatro.ServerStandIn;

internal sealed record BinanceAccount(string ApiKey, string ApiSecret, List<BinanceBalance> Balances);

/// <summary>Amounts are strings, as Binance sends them.</summary>
internal sealed record BinanceBalance(string Asset, string Free, string Locked);

internal static class BinanceAccountEndpoint
{
    /// <summary>
    /// The signature is the lowercase hex HMAC-SHA256, keyed with the API secret, of the query
    /// string before "&amp;signature=".
    /// </summary>
    public static void MapBinanceAccount(this WebApplication app, List<BinanceAccount> accounts)
        => app.MapGet("/api/v3/account", (HttpRequest request) =>
        {
            var account = accounts.FirstOrDefault(a => a.ApiKey == request.Headers["X-MBX-APIKEY"].ToString());
            if (account is null)
                return Results.Json(new { code = -2015, msg = "Invalid API-key, IP, or permissions for action." }, statusCode: 401);
            var query = request.QueryString.Value?.TrimStart('?') ?? "";
            var at = query.IndexOf("&signature=", StringComparison.Ordinal);
            if (at < 0 || query[(at + "&signature=".Length)..] != Convert.ToHexStringLower(
                    HMACSHA256.HashData(Encoding.UTF8.GetBytes(account.ApiSecret), Encoding.UTF8.GetBytes(query[..at]))))
                return Results.Json(new { code = -1022, msg = "Signature for this request is not valid." }, statusCode: 400);
            return Results.Json(new { balances = account.Balances });
        });
}

using System.Globalization;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Tallatro.Connectors.Abstractions;
using Tallatro.Shared.Models;

namespace Tallatro.Connectors.Binance;

/// <summary>
/// Binance spot: при подключении читает подписанный запрос счёта и публикует
/// остатки как фондование.
/// </summary>
public sealed class BinanceBrokerConnector : ConnectorBase
{
    private const string PublicApi = "https://api.binance.com";

    public BinanceBrokerConnector(ConnectorConfig config, ILogger<BinanceBrokerConnector> logger)
        : base(config, logger) { }

    private Uri BaseAddress => new(string.IsNullOrEmpty(Config.Host)
        ? PublicApi
        : Config.Port is int port ? $"http://{Config.Host}:{port}" : $"http://{Config.Host}");

    protected override async Task ConnectCoreAsync(CancellationToken ct)
    {
        using var http = new HttpClient { BaseAddress = BaseAddress };
        // Подпись — HMAC-SHA256 строки запроса ключом секрета, в нижнем hex.
        var query = $"timestamp={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";
        var signature = Convert.ToHexStringLower(HMACSHA256.HashData(
            Encoding.UTF8.GetBytes(Config.ApiSecret ?? string.Empty), Encoding.UTF8.GetBytes(query)));

        using var request = new HttpRequestMessage(HttpMethod.Get, $"/api/v3/account?{query}&signature={signature}");
        request.Headers.Add("X-MBX-APIKEY", Config.ApiKey ?? string.Empty);
        using var response = await http.SendAsync(request, ct);

        if (!response.IsSuccessStatusCode)
        {
            var error = await response.Content.ReadFromJsonAsync<ErrorResponse>(ct);
            throw new InvalidOperationException(error?.Msg ?? $"Binance: HTTP {(int)response.StatusCode}");
        }

        var account = await response.Content.ReadFromJsonAsync<AccountResponse>(ct);
        var count = 0;
        foreach (var b in account?.Balances ?? [])
        {
            var free = decimal.Parse(b.Free, CultureInfo.InvariantCulture);
            var locked = decimal.Parse(b.Locked, CultureInfo.InvariantCulture);
            if (free == 0 && locked == 0) continue;
            PublishFund(new BrokerFund
            {
                CurrCode = b.Asset,
                CurrentBalance = free + locked,
                Available = free,
                Locked = locked,
                ConnectorId = Config.Id,
                ConnectorName = Config.DisplayName,
                UpdatedAt = DateTime.UtcNow,
            });
            count++;
        }
        Logger.LogInformation("[{Name}] Загружено {Count} остатков", Config.DisplayName, count);
    }

    protected override Task DisconnectCoreAsync(CancellationToken ct) => Task.CompletedTask;

    private sealed record AccountResponse(List<Balance> Balances);
    private sealed record Balance(string Asset, string Free, string Locked);
    private sealed record ErrorResponse(int Code, string Msg);
}

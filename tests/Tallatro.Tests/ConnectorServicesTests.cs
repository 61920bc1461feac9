/*
 * Runs the connector services against the shared ServerStandIn fixture. The first test points a
 * Binance connector at the fixture's port: the right secret publishes balances as funds, and a
 * wrong one leaves the connector in Error. The second test round-trips connector credentials
 * through the server as an encrypted blob. Each test builds its own provider, adding the connector
 * registrations on top of the client wiring, and the credentials test signs in a fresh user first.
 */
using System.Text.Json;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Tallatro.Client.Api;
using Tallatro.Connectors;
using Tallatro.Connectors.Abstractions;
using Tallatro.Shared.DTOs.Connectors;
using Tallatro.Shared.Models;
using Xunit;

namespace Tallatro.Tests;

[Collection(ServerStandIn.Name)]
public class ConnectorServicesTests(ServerStandIn server)
{
    /// <summary>
    /// Each call gives a new provider, so events and statuses from one test never reach another.
    /// </summary>
    private ServiceProvider Services() => server.BuildServices(s => s.AddTallatroConnectors());

    [Fact]
    public async Task Binance_RightKeyGivesBalancesAsFunds_WrongSecretGivesError()
    {
        await using var sp = Services();
        var manager = sp.GetRequiredService<IConnectorManager>();
        var funds = new List<BrokerFund>();
        manager.FundReceived += (_, f) => funds.Add(f);
        // The fixture also answers Binance's account request, so the connector is pointed at the
        // fixture's loopback port.
        var port = new Uri(server.BaseUrl).Port;

        await manager.AddOrUpdateAsync(new ConnectorConfig
        {
            Id = 1, DisplayName = "Binance", Type = ConnectorType.Binance, Host = "127.0.0.1", Port = port,
            ApiKey = "standin-binance-key", ApiSecret = "standin-binance-secret",
        });
        await manager.ConnectAsync(1);

        Assert.Equal(ConnectionState.Connected, Assert.Single(manager.Statuses).State);
        Assert.Equal(["BTC", "USDT"], funds.Select(f => f.CurrCode));
        Assert.Equal(0.5m, funds[0].CurrentBalance);
        // USDT has 100 locked, so its current balance is available plus locked: 1250.75 + 100 =
        // 1350.75.
        Assert.Equal((1350.75m, 1250.75m, 100m), (funds[1].CurrentBalance, funds[1].Available, funds[1].Locked));

        await manager.AddOrUpdateAsync(new ConnectorConfig
        {
            Id = 2, DisplayName = "Binance", Type = ConnectorType.Binance, Host = "127.0.0.1", Port = port,
            ApiKey = "standin-binance-key", ApiSecret = "wrong-secret",
        });
        await manager.ConnectAsync(2);

        var failed = manager.Statuses.Single(s => s.ConnectorId == 2);
        Assert.Equal(ConnectionState.Error, failed.State);
        // A wrong secret fails the signature check; ConnectAsync does not throw, and the server's
        // message ends up on the status.
        Assert.Equal("Signature for this request is not valid.", failed.ErrorMessage);
    }

    [Fact]
    public async Task Credentials_ServerHoldsOnlyBlob_LoadGivesSecretsBack_ForeignKeyGivesEmpty_DeleteRemoves()
    {
        await using var sp = Services();
        // A new user starts with no stored credentials, which the single-row asserts below rely
        // on.
        await server.SignInNewUserAsync(sp);
        var service = sp.GetRequiredService<ConnectorConfigService>();
        var api = sp.GetRequiredService<IConnectorCredentialsApi>();

        // Adapter id 2 loads back as ConnectorType.Binance.
        var saved = await service.SaveAsync(2, true, "my-key", "my-secret", "my-pass", "127.0.0.1", 9000,
            new() { ["region"] = "eu" });

        var stored = Assert.Single(await api.GetAllAsync());
        // The server copy must not show the key or the secret in plain text.
        Assert.DoesNotContain("my-secret", stored.EncryptedBlob);
        Assert.DoesNotContain("my-key", stored.EncryptedBlob);

        var loaded = Assert.Single(await service.LoadAllAsync());
        Assert.Equal((saved.Id, ConnectorType.Binance, "127.0.0.1", 9000, true),
            (loaded.Id, loaded.Type, loaded.Host, loaded.Port, loaded.AutoConnect));
        Assert.Equal(("my-key", "my-secret", "my-pass", "eu"),
            (loaded.ApiKey, loaded.ApiSecret, loaded.Password, loaded.Extra["region"]));

        // A blob from another machine's key ring cannot be read here.
        var foreign = new EphemeralDataProtectionProvider().CreateProtector("Tallatro.ConnectorCredentials")
            .Protect(JsonSerializer.Serialize(new ConnectorSecretPayload { ApiKey = "other-key" }));
        var other = await api.CreateAsync(new ConnectorCredentialCreateDto { AdapterId = 2, EncryptedBlob = foreign });
        // Loading does not fail on a blob it cannot read: the row still comes back, with its
        // secrets left null.
        var otherLoaded = (await service.LoadAllAsync()).Single(c => c.Id == other.Id);
        Assert.Null(otherLoaded.ApiKey);
        Assert.Null(otherLoaded.ApiSecret);

        await service.DeleteAsync(saved.Id);
        // Only the foreign row is left once the saved one is deleted.
        Assert.Equal([other.Id], (await api.GetAllAsync()).Select(c => c.Id));
    }
}

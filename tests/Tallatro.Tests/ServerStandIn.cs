// Starts the Tallatro API stand-in (stubs/TallatroServerStandIn) in this process on a free loopback
// port with its seed file, and builds services wired the way App.ConfigureServices wires them.
// Usage:
//   [Collection(ServerStandIn.Name)]                 // one shared stand-in; the classes run one at a time
//   public class MyTests(ServerStandIn server)
//   {
//       [Fact] public async Task Job()
//       {
//           using var sp = server.BuildServices(s => s.AddSingleton<ConnectorConfigService>());
//           var login = await server.SignInNewUserAsync(sp);   // fresh user, password ServerStandIn.Password
//           var api = sp.GetRequiredService<IConnectorCredentialsApi>();
//       }
//   }
// server.BaseUrl ("http://127.0.0.1:<port>/") also serves Binance's GET api/v3/account; the seed holds
// key "standin-binance-key", secret "standin-binance-secret" (BTC free 0.50000000, USDT 1250.75000000/100).
// The application data folder (XDG_CONFIG_HOME) is a temp folder, so token file and keys are the tests' own.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Tallatro.Client.Api;
using Tallatro.Client.Auth;
using Tallatro.Client.Http;
using Tallatro.Routing;
using Tallatro.ServerStandIn;
using Xunit;

namespace Tallatro.Tests;

[CollectionDefinition(ServerStandIn.Name)]
public sealed class ServerStandInCollection : ICollectionFixture<ServerStandIn>;

public sealed class ServerStandIn : IAsyncLifetime
{
    public const string Name = "ServerStandIn";
    public const string Password = "secret1";
    private readonly string _appData = Directory.CreateTempSubdirectory("tallatro-tests").FullName;
    private WebApplication _app = null!;

    public string BaseUrl { get; private set; } = "";

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
        _app = StandInServer.Build([Path.Combine(AppContext.BaseDirectory, "server-seed.json"), "--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        BaseUrl = _app.Urls.Single() + "/";
    }

    public async Task DisposeAsync()
    {
        await _app.DisposeAsync();
        Directory.Delete(_appData, true);
    }

    public ServiceProvider BuildServices(Action<IServiceCollection>? extra = null)
    {
        var config = new ConfigurationBuilder()
            .AddTallatroDefaults()
            .AddInMemoryCollection([new("Api:BaseUrl", BaseUrl)])
            .Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(config);
        services.AddDataProtection()
            .PersistKeysToFileSystem(new DirectoryInfo(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tallatro", "keys")))
            .SetApplicationName("Tallatro");
        services
            .AddTallatroApiCore()
            .AddApiRoutesFromConfig(config)
            .AddSingleton<ITokenStore, FileTokenStore>()
            .AddSingleton<IAuthService, AuthService>()
            .Configure<AuthAccessOptions>(o => { o.RequiredRoles = Array.Empty<string>(); })
            .AddApiClient<IAuthApi>(ApiRoute.Auth, authRequired: false)
            .AddApiClient<IUsersApi>(ApiRoute.Users)
            .AddApiClient<ITradingAdaptersApi>(ApiRoute.TradingAdapters)
            .AddApiClient<IConnectorCredentialsApi>(ApiRoute.ConnectorCredentials)
            .AddApiClient<ISecuritiesApi>(ApiRoute.Securities);
        extra?.Invoke(services);
        return services.BuildServiceProvider();
    }

    /// <summary>Registers a new user through IAuthService (its tokens land in the store); returns the login.</summary>
    public async Task<string> SignInNewUserAsync(IServiceProvider sp)
    {
        var login = "u" + Guid.NewGuid().ToString("N")[..10];
        await sp.GetRequiredService<IAuthService>().RegisterAsync(login, login + "@example.test", Password);
        return login;
    }
}

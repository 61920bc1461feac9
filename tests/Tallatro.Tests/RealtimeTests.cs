/*
 * Hosts the admin hub in process with a test authentication scheme. It checks that RealtimeClient
 * receives company changes broadcast on the upsert and deleted topics, is refused without a token,
 * and connects again after stopping. A hub filter releases a semaphore once per completed
 * connection. Tests wait on that semaphore after each start, because a broadcast sent earlier
 * could miss the new connection.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Tallatro.Realtime;
using Tallatro.Realtime.Client;
using Tallatro.Realtime.Server;
using Tallatro.Shared.DTOs.Companies;
using Xunit;

namespace Tallatro.Tests;

public class RealtimeTests : IAsyncLifetime
{
    /// <summary>
    /// One filter instance is registered with SignalR and also awaited by StartAndWaitConnected, so
    /// both see the same count.
    /// </summary>
    private readonly Connected _connected = new();
    private WebApplication _app = null!;
    private Uri _hubUri = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 picks a free port; _app.Urls gives the bound address after start.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        // TokenHandler authenticates only the bearer value "secret".
        builder.Services.AddAuthentication("Test").AddScheme<AuthenticationSchemeOptions, TokenHandler>("Test", null);
        builder.Services.AddAuthorization();
        builder.Services.AddSignalR(o => o.AddFilter(_connected));
        builder.Services.AddSingleton<IRealtimeBroadcaster, RealtimeBroadcaster>();
        _app = builder.Build();
        _app.UseAuthentication();
        _app.UseAuthorization();
        _app.MapHub<AdminHub>("/hubs/admin");
        await _app.StartAsync();
        // The hub URI is built only after StartAsync, once the bound port is known.
        _hubUri = new Uri(new Uri(_app.Urls.First()), "/hubs/admin");
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    [Fact]
    public async Task UpsertAndDeletedTopics_ReachCompaniesChangedWithPayload()
    {
        await using var client = new RealtimeClient(new Tokens("secret"));
        var received = new List<EntityChanged<CompanyDto>>();
        var two = new TaskCompletionSource();
        // The lock guards the list against handlers running on other threads; the second event
        // completes the wait.
        client.CompaniesChanged += (_, e) => { lock (received) { received.Add(e.Payload); if (received.Count == 2) two.TrySetResult(); } };
        await StartAndWaitConnected(client);

        var broadcaster = _app.Services.GetRequiredService<IRealtimeBroadcaster>();
        await broadcaster.BroadcastAsync(TopicNames.Upsert(TopicNames.Companies),
            new EntityChanged<CompanyDto>(ChangeType.Created, new CompanyDto { Id = 5, Name = "Сбербанк" }));
        await broadcaster.BroadcastAsync(TopicNames.Deleted(TopicNames.Companies),
            new EntityChanged<CompanyDto>(ChangeType.Deleted, new CompanyDto { Id = 6 }));
        // Both topics arrive through CompaniesChanged, in the order they were sent.
        await two.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal((ChangeType.Created, 5, "Сбербанк"), (received[0].ChangeType, received[0].Entity.Id, received[0].Entity.Name));
        Assert.Equal((ChangeType.Deleted, 6), (received[1].ChangeType, received[1].Entity.Id));
    }

    [Fact]
    public async Task ClientWithoutToken_IsRefused()
    {
        await using var client = new RealtimeClient(new Tokens(null));

        // With no token, TokenHandler gives no result and the connection attempt fails with an
        // HTTP error.
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => client.StartAsync(_hubUri));
    }

    [Fact]
    public async Task StartAfterStop_ConnectsAgain()
    {
        await using var client = new RealtimeClient(new Tokens("secret"));
        var got = new TaskCompletionSource<int>();
        client.CompaniesChanged += (_, e) => got.TrySetResult(e.Payload.Entity.Id);
        await StartAndWaitConnected(client);
        await client.StopAsync();

        // The same client is started again after StopAsync and must receive broadcasts on the new
        // connection.
        await StartAndWaitConnected(client);
        await _app.Services.GetRequiredService<IRealtimeBroadcaster>().BroadcastAsync(TopicNames.Upsert(TopicNames.Companies),
            new EntityChanged<CompanyDto>(ChangeType.Updated, new CompanyDto { Id = 9 }));

        Assert.Equal(9, await got.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    // The handshake answer can reach the client before the server lists the connection for broadcasts.
    private async Task StartAndWaitConnected(RealtimeClient client)
    {
        await client.StartAsync(_hubUri);
        // Each connection releases the semaphore once, and only after the hub has handled the
        // connect.
        Assert.True(await _connected.Count.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    private sealed class Tokens(string? token) : ITokenAccessor
    {
        /// <summary>
        /// Returns the same token for every request; null means the client sends none.
        /// </summary>
        public Task<string?> GetAccessTokenAsync() => Task.FromResult(token);
    }

    private sealed class Connected : IHubFilter
    {
        public SemaphoreSlim Count { get; } = new(0);

        public async Task OnConnectedAsync(HubLifetimeContext context, Func<HubLifetimeContext, Task> next)
        {
            // Awaiting next first means the release comes after the hub has finished its own
            // connect handling.
            await next(context);
            Count.Release();
        }
    }

    private sealed class TokenHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
    {
        /// <summary>
        /// Any other header value gives NoResult, so the request is unauthenticated.
        /// </summary>
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
            => Task.FromResult(Request.Headers.Authorization.ToString() == "Bearer secret"
                ? AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity([], Scheme.Name)), Scheme.Name))
                : AuthenticateResult.NoResult());
    }
}

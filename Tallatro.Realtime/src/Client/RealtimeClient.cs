/*
 * Holds one SignalR hub connection and turns its messages into typed .NET events for nine entity
 * types. StartAsync builds the connection with a token provider and automatic reconnect, registers
 * handlers for two topics per entity type (upserted and deleted), then connects. Both topic
 * handlers for a type raise the same event. StopAsync tears the connection down and clears it, so
 * a later StartAsync builds a fresh one. The connection field is the only mutable state these
 * methods share.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Tallatro.Shared.DTOs.Boards;
using Tallatro.Shared.DTOs.Companies;
using Tallatro.Shared.DTOs.Events;
using Tallatro.Shared.DTOs.Roles;
using Tallatro.Shared.DTOs.Sectors;
using Tallatro.Shared.DTOs.Securities;
using Tallatro.Shared.DTOs.SecurityTypes;
using Tallatro.Shared.DTOs.Stocks;
using Tallatro.Shared.DTOs.Users;

namespace Tallatro.Realtime.Client;

public sealed class RealtimeClient : IRealtimeClient
{
    private readonly ITokenAccessor _tokenAccessor;
    /// <summary>
    /// Null before the first start and after StopAsync; otherwise the latest connection, whatever
    /// its state.
    /// </summary>
    private HubConnection? _hub;
    public RealtimeClient(ITokenAccessor tokenAccessor)
        => _tokenAccessor = tokenAccessor;

    public event EventHandler<RealtimeEventArgs<EntityChanged<CompanyDto>>>? CompaniesChanged;
    public event EventHandler<RealtimeEventArgs<EntityChanged<BoardDto>>>? BoardsChanged;
    public event EventHandler<RealtimeEventArgs<EntityChanged<RoleDto>>>? RolesChanged;
    public event EventHandler<RealtimeEventArgs<EntityChanged<SectorDto>>>? SectorsChanged;
    public event EventHandler<RealtimeEventArgs<EntityChanged<SecurityDto>>>? SecuritiesChanged;
    public event EventHandler<RealtimeEventArgs<EntityChanged<SecurityTypeDto>>>? SecurityTypesChanged;
    public event EventHandler<RealtimeEventArgs<EntityChanged<StockDto>>>? StocksChanged;
    public event EventHandler<RealtimeEventArgs<EntityChanged<TypeEventDto>>>? TypeEventsChanged;
    public event EventHandler<RealtimeEventArgs<EntityChanged<UserDto>>>? UsersChanged;

    /// <summary>
    /// Returns without doing anything while a connection is Connected, Connecting or Reconnecting,
    /// so a second call with another hubUri is ignored. Handlers belong to one connection object,
    /// so building a new one on each start keeps registrations from piling up.
    /// </summary>
    public async Task StartAsync(Uri hubUri)
    {
        // A connection in the disconnected state is disposed and replaced by a new one.
        if (_hub is not null && _hub.State != HubConnectionState.Disconnected) return;
        if (_hub is not null) await _hub.DisposeAsync();

        // Automatic reconnect keeps the connection in Reconnecting after a drop, which StartAsync
        // treats as live; once retries give up it is Disconnected and gets rebuilt.
        _hub = new HubConnectionBuilder()
            .WithUrl(hubUri, options =>
            {
                // The accessor is called each time SignalR asks for a token rather than once here,
                // so a reconnect can pick up a renewed token.
                options.AccessTokenProvider = async () =>
                    await _tokenAccessor.GetAccessTokenAsync();
            })
            .WithAutomaticReconnect()
            .Build();

        // Subscriptions hier:
        _hub.On<EntityChanged<RoleDto>>(TopicNames.Upsert(TopicNames.Roles),
            p => RolesChanged?.Invoke(this, new(p)));
        // The event args carry only the payload, so subscribers can tell an upsert from a delete
        // only through the payload itself.
        _hub.On<EntityChanged<RoleDto>>(TopicNames.Deleted(TopicNames.Roles),
            p => RolesChanged?.Invoke(this, new(p)));

        _hub.On<EntityChanged<CompanyDto>>(TopicNames.Upsert(TopicNames.Companies),
            p => CompaniesChanged?.Invoke(this, new(p)));
        _hub.On<EntityChanged<CompanyDto>>(TopicNames.Deleted(TopicNames.Companies),
            p => CompaniesChanged?.Invoke(this, new(p)));

        _hub.On<EntityChanged<BoardDto>>(TopicNames.Upsert(TopicNames.Boards),
            p => BoardsChanged?.Invoke(this, new(p)));
        _hub.On<EntityChanged<BoardDto>>(TopicNames.Deleted(TopicNames.Boards),
            p => BoardsChanged?.Invoke(this, new(p)));

        _hub.On<EntityChanged<SectorDto>>(TopicNames.Upsert(TopicNames.Sectors),
            p => SectorsChanged?.Invoke(this, new(p)));
        _hub.On<EntityChanged<SectorDto>>(TopicNames.Deleted(TopicNames.Sectors),
            p => SectorsChanged?.Invoke(this, new(p)));

        _hub.On<EntityChanged<SecurityDto>>(TopicNames.Upsert(TopicNames.Securities),
            p => SecuritiesChanged?.Invoke(this, new(p)));
        _hub.On<EntityChanged<SecurityDto>>(TopicNames.Deleted(TopicNames.Securities),
            p => SecuritiesChanged?.Invoke(this, new(p)));

        _hub.On<EntityChanged<SecurityTypeDto>>(TopicNames.Upsert(TopicNames.SecurityTypes),
            p => SecurityTypesChanged?.Invoke(this, new(p)));
        _hub.On<EntityChanged<SecurityTypeDto>>(TopicNames.Deleted(TopicNames.SecurityTypes),
            p => SecurityTypesChanged?.Invoke(this, new(p)));

        _hub.On<EntityChanged<StockDto>>(TopicNames.Upsert(TopicNames.Stocks),
            p => StocksChanged?.Invoke(this, new(p)));
        _hub.On<EntityChanged<StockDto>>(TopicNames.Deleted(TopicNames.Stocks),
            p => StocksChanged?.Invoke(this, new(p)));

        _hub.On<EntityChanged<TypeEventDto>>(TopicNames.Upsert(TopicNames.TypeEvents),
            p => TypeEventsChanged?.Invoke(this, new(p)));
        _hub.On<EntityChanged<TypeEventDto>>(TopicNames.Deleted(TopicNames.TypeEvents),
            p => TypeEventsChanged?.Invoke(this, new(p)));

        _hub.On<EntityChanged<UserDto>>(TopicNames.Upsert(TopicNames.Users),
            p => UsersChanged?.Invoke(this, new(p)));
        _hub.On<EntityChanged<UserDto>>(TopicNames.Deleted(TopicNames.Users),
            p => UsersChanged?.Invoke(this, new(p)));

        // Handlers are registered before connecting so that messages arriving right after the
        // connect reach them. If this throws, the field keeps a Disconnected connection, and the
        // next call disposes and rebuilds it.
        await _hub.StartAsync();
    }

    public async Task StopAsync()
    {
        // Without a connection this does nothing, so a second call is harmless.
        if (_hub is null) return;
        await _hub.StopAsync();
        await _hub.DisposeAsync();
        // Clearing the field makes the next StartAsync build a new connection instead of touching
        // a disposed one.
        _hub = null;
    }

    /// <summary>
    /// Disposes the current connection if there is one, without calling StopAsync first.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_hub is not null)
            await _hub.DisposeAsync();
    }
}

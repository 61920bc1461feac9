/*
 * Contract for a client that connects to a hub at a given address and turns server pushes into one
 * .NET event per entity type. Each event carries an EntityChanged payload wrapped in
 * RealtimeEventArgs. The connection's life runs from StartAsync to StopAsync or disposal.
 */
using Tallatro.Realtime;
using Tallatro.Shared.DTOs.Companies;
using Tallatro.Shared.DTOs.Boards;
using Tallatro.Shared.DTOs.Roles;
using Tallatro.Shared.DTOs.Sectors;
using Tallatro.Shared.DTOs.Securities;
using Tallatro.Shared.DTOs.SecurityTypes;
using Tallatro.Shared.DTOs.Stocks;
using Tallatro.Shared.DTOs.Events;
using Tallatro.Shared.DTOs.Users;

namespace Tallatro.Realtime.Client;

public interface IRealtimeClient : IAsyncDisposable
{
    Task StartAsync(Uri hubUri);
    Task StopAsync();

    event EventHandler<RealtimeEventArgs<EntityChanged<CompanyDto>>> CompaniesChanged;
    event EventHandler<RealtimeEventArgs<EntityChanged<BoardDto>>> BoardsChanged;
    event EventHandler<RealtimeEventArgs<EntityChanged<RoleDto>>> RolesChanged;
    event EventHandler<RealtimeEventArgs<EntityChanged<SectorDto>>> SectorsChanged;
    event EventHandler<RealtimeEventArgs<EntityChanged<SecurityDto>>> SecuritiesChanged;
    event EventHandler<RealtimeEventArgs<EntityChanged<SecurityTypeDto>>> SecurityTypesChanged;
    event EventHandler<RealtimeEventArgs<EntityChanged<StockDto>>> StocksChanged;
    event EventHandler<RealtimeEventArgs<EntityChanged<TypeEventDto>>> TypeEventsChanged;
    event EventHandler<RealtimeEventArgs<EntityChanged<UserDto>>> UsersChanged;
}

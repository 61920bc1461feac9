/*
 * Sends payloads to every client connected to AdminHub. It goes through the hub context, so code
 * outside the hub can push.
 */
using Microsoft.AspNetCore.SignalR;
using Tallatro.Shared.DTOs.Companies;
using Tallatro.Shared.DTOs.Boards;
using Tallatro.Shared.DTOs.Roles;
using Tallatro.Shared.DTOs.Sectors;
using Tallatro.Shared.DTOs.Securities;
using Tallatro.Shared.DTOs.SecurityTypes;
using Tallatro.Shared.DTOs.Stocks;
using Tallatro.Shared.DTOs.Events;
using Tallatro.Shared.DTOs.Users;

namespace Tallatro.Realtime.Server;

public sealed class RealtimeBroadcaster : IRealtimeBroadcaster
{
    private readonly IHubContext<AdminHub> _hub;
    public RealtimeBroadcaster(IHubContext<AdminHub> hub) => _hub = hub;

    /// <summary>
    /// The topic becomes the client-side method name, so it must match a name registered with On,
    /// such as "Roles.Upserted".
    /// </summary>
    public Task BroadcastAsync<T>(string topic, T payload)
        => _hub.Clients.All.SendAsync(topic, payload);
}

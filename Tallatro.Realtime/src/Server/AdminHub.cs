/*
 * Empty SignalR hub that accepts only authenticated connections; servers push through it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace Tallatro.Realtime.Server;

[Authorize]
public sealed class AdminHub : Hub { }

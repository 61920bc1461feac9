/*
 * Server-side contract for sending a payload to clients under a named topic.
 */
namespace Tallatro.Realtime.Server;

public interface IRealtimeBroadcaster
{
    Task BroadcastAsync<T>(string topic, T payload);
}

/*
 * Event arguments that carry one payload of any type, read-only after construction.
 */
namespace Tallatro.Realtime;

public sealed class RealtimeEventArgs<T> : EventArgs
{
    public RealtimeEventArgs(T payload) => Payload = payload;
    public T Payload { get; }
}

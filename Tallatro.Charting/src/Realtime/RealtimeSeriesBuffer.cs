/*
 * Concurrent FIFO: producers enqueue through Append or AppendRange, and a consumer drains in
 * arrival order with TryDequeue, which returns false when empty; a batch is enqueued item by item.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Tallatro.Charting.Realtime;

public sealed class RealtimeSeriesBuffer<T> : IRealtimeAppender<T>
{
    private readonly ConcurrentQueue<T> _queue = new();

    public void Append(T point)
    {
        _queue.Enqueue(point);
    }

    public void AppendRange(IEnumerable<T> points)
    {
        foreach (var p in points)
            _queue.Enqueue(p);
    }

    public bool TryDequeue(out T item) => _queue.TryDequeue(out item!);
}

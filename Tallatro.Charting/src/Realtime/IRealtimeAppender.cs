/*
 * Contract for pushing points into a sink, one at a time or in batches.
 */
using System.Collections.Generic;

namespace Tallatro.Charting.Realtime;

public interface IRealtimeAppender<TPoint>
{
    void Append(TPoint point);
    void AppendRange(IEnumerable<TPoint> points);
}

/*
 * Generic series storage: points live in one private list that subclasses fill through Add,
 * AddRange and Clear, and each subclass supplies its own Type.
 */
using System.Collections.Generic;
using System.Linq;
using Tallatro.Charting.Abstractions;

namespace Tallatro.Charting.Core;

public abstract class SeriesBase<TPoint> : ISeries
{
    private readonly List<TPoint> _points = new();

    protected SeriesBase(string key) => Key = key;

    public string Key { get; }
    public abstract SeriesType Type { get; }
    public bool IsVisible { get; set; } = true;

    public IReadOnlyList<TPoint> TypedPoints => _points;
    /// <summary>
    /// Each read builds a new list, so points added later do not appear in a Points result fetched
    /// earlier; TypedPoints exposes the live list instead.
    /// </summary>
    public IReadOnlyList<object> Points => _points.Cast<object>().ToList();

    public void Clear() => _points.Clear();
    public void Add(TPoint p) => _points.Add(p);
    public void AddRange(IEnumerable<TPoint> items) => _points.AddRange(items);
}

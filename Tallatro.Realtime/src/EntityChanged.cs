namespace Tallatro.Realtime;

/// <summary>
/// One change notice: what happened and the entity it happened to.
/// </summary>
public sealed record EntityChanged<T>(ChangeType ChangeType, T Entity);

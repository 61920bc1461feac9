/*
 * Numbered kinds of entity change (created, updated, deleted), starting at one.
 */
namespace Tallatro.Realtime;

public enum ChangeType
{
    Created = 1,
    Updated = 2,
    Deleted = 3
}

/*
 * Topic names shared by server and client; each constant equals its own identifier through nameof,
 * such as Roles being "Roles".
 */
namespace Tallatro.Realtime;

public static class TopicNames
{
    public const string Roles = nameof(Roles);
    public const string Users = nameof(Users);
    public const string TypeEvents = nameof(TypeEvents);
    public const string Events = nameof(Events);
    public const string Companies = nameof(Companies);
    public const string Boards = nameof(Boards);
    public const string Stocks = nameof(Stocks);
    public const string Securities = nameof(Securities);
    public const string Sectors = nameof(Sectors);
    public const string SecurityTypes = nameof(SecurityTypes);

    /// <summary>
    /// Builds a message name from a group. For example, Upsert(Roles) gives "Roles.Upserted" and
    /// Deleted(Roles) gives "Roles.Deleted".
    /// </summary>
    public static string Upsert(string group) => $"{group}.Upserted";
    public static string Deleted(string group) => $"{group}.Deleted";
}

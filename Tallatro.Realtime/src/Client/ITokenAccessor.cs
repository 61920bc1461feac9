/*
 * Supplies the access token, possibly null, that the realtime client sends when it connects.
 */
namespace Tallatro.Realtime.Client;

public interface ITokenAccessor
{
    Task<string?> GetAccessTokenAsync();
}

/*
 * Holds the API base address, which must be set at initialization.
 */
namespace Tallatro.Routing;

public class ApiOptions
{
    public required string BaseUrl { get; init; }
}

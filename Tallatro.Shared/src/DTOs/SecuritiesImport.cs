namespace Tallatro.Shared.DTOs.Securities.Import;

/// <summary>
/// Empty body type. A serialized instance is just an empty object.
/// </summary>
public class ImportSecuritiesRequest
{
}

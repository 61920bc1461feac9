namespace Tallatro.Shared.Logging;

/// <summary>
/// No members are declared, so no value of this enum has a name.
/// </summary>
public enum LogChannel
{
}

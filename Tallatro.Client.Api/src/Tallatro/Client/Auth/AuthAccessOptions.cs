namespace Tallatro.Client.Auth;

public class AuthAccessOptions
{
    /// <summary>
    /// Roles the access token must carry, every one of them; a login without them is refused.
    /// </summary>
    public string[] RequiredRoles { get; set; } = [];
}

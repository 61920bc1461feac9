namespace Tallatro.Shared.DTOs.Auth;

public record LoginRequest(string Login, string Password, bool RememberMe);

public record RegisterRequest(string UserName, string Email, string Password);

public record RefreshRequest(string RefreshToken);

/// <summary>
/// AccessToken is a JWT: its expiry and claims are read from the token itself.
/// </summary>
public class TokenResponse
{
    public string AccessToken { get; set; } = "";
    public string RefreshToken { get; set; } = "";
}

namespace Tallatro.Shared.DTOs.Users;

public class UserDto
{
    public int Id { get; set; }
    public string UserName { get; set; } = "";
    public string Email { get; set; } = "";
}

public class CreateUserDto
{
    public string UserName { get; set; } = "";
    public string Email { get; set; } = "";
}

public class UpdateUserDto
{
    public string UserName { get; set; } = "";
    public string Email { get; set; } = "";
}

/// <summary>
/// Positional record, so both passwords must be supplied when it is constructed.
/// </summary>
public record ChangePasswordDto(string CurrentPassword, string NewPassword);

namespace Tallatro.Shared.DTOs.Roles;

/// <summary>
/// Only a read DTO exists for roles, with no create or update shapes.
/// </summary>
public class RoleDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

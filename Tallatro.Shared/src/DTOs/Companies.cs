namespace Tallatro.Shared.DTOs.Companies;

public class CompanyDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public class CompanyCreateDto
{
    public string Name { get; set; } = "";
}

public class CompanyUpdateDto
{
    public string Name { get; set; } = "";
}

/// <summary>
/// Has no members, so a serialized instance is an empty JSON object.
/// </summary>
public class ImportCompaniesRequest
{
}

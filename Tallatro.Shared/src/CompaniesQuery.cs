/*
 * PageQuery record extended with an optional, nullable sector id and securities-only flag.
 */
namespace Tallatro.Shared.Queries;

public record CompaniesQuery : PageQuery
{
    public int? SectorId { get; init; }
    public bool? OnlyWithSecurities { get; set; }
}

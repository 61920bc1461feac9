/*
 * Refit client for companies where CRUD and paging come from the base interfaces and paged reads
 * are filtered by CompaniesQuery.
 */
using Refit;
using Tallatro.Client.Api.Base;
using Tallatro.Shared.DTOs.Companies;
using Tallatro.Shared.Queries;

namespace Tallatro.Client.Api;

public interface ICompaniesApi :
    ICrudApi<CompanyDto, int, CompanyCreateDto, CompanyUpdateDto>,
    IPageableReadApi<CompanyDto, CompaniesQuery>
{
    /// <summary>
    /// Lookup sends q and limit as query parameters, with q optional and limit defaulting to 50.
    /// </summary>
    [Get("/lookup")]
    Task<List<CompanyDto>> LookupAsync([Query] string? q = null, [Query] int limit = 50);
}

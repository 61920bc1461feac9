/*
 * Refit contract that reads companies from a remote service, either as a full list or as
 * searchable pages.
 */
using Refit;
using Tallatro.Shared.DTOs;
using Tallatro.Shared.DTOs.Companies;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tallatro.Client.Api.Import;
public interface IRemoteCompaniesApi
{
    [Get("/api/companies/all")]
    Task<List<CompanyDto>> GetAllAsync();
    
    /// <summary>
    /// Defaults to page 1 with 200 items per page, and a null search is left out of the query.
    /// </summary>
    [Get("/api/companies")]
    Task<PagedResult<CompanyDto>> GetAsync(
       [AliasAs("search")] string? search = null,
       [AliasAs("page")] int page = 1,
       [AliasAs("pageSize")] int pageSize = 200);
}

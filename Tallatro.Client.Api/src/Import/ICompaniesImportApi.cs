/*
 * Refit contract that posts a company import request to a fixed route and returns no body.
 */
using Refit;
using Tallatro.Shared.DTOs.Companies;

namespace Tallatro.Client.Api.Import;
public interface ICompaniesImportApi
{
    [Post("/api/companies/import")]
    Task ImportAsync([Body] ImportCompaniesRequest req);
}

/*
 * Refit client for projects, keyed by short ids, with CRUD, paged reads and an unpaged full
 * listing.
 */
using Refit;
using Tallatro.Client.Api.Base;
using Tallatro.Shared.DTOs.Projects;
using Tallatro.Shared.Queries;

namespace Tallatro.Client.Api;

public interface IProjectsApi :
    ICrudApi<ProjectDto, short, ProjectCreateDto, ProjectUpdateDto>,
    IPageableReadApi<ProjectDto, PageQuery>
{
    [Get("/all")]
    Task<List<ProjectDto>> GetAllListAsync();
}

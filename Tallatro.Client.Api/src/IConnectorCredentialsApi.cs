using Refit;
using Tallatro.Shared.DTOs.Connectors;

namespace Tallatro.Client.Api;

/// <summary>
/// Stored broker connections of the signed-in user; secrets travel only as the protected blob.
/// </summary>
public interface IConnectorCredentialsApi
{
    [Get("/")]
    Task<List<ConnectorCredentialDto>> GetAllAsync();

    [Post("/")]
    Task<ConnectorCredentialDto> CreateAsync([Body] ConnectorCredentialCreateDto dto);

    [Delete("/{id}")]
    Task DeleteAsync(int id);
}

namespace Tallatro.Shared.DTOs.Connectors;

/// <summary>
/// A stored broker connection. The server keeps the secrets only as the opaque EncryptedBlob.
/// </summary>
public class ConnectorCredentialDto
{
    public int Id { get; set; }
    public int AdapterId { get; set; }
    public string AdapterName { get; set; } = "";
    public int AdapterType { get; set; }
    public string EncryptedBlob { get; set; } = "";
    public bool AutoConnect { get; set; }
    public string? Host { get; set; }
    public int? Port { get; set; }
}

public class ConnectorCredentialCreateDto
{
    public int AdapterId { get; set; }
    public string EncryptedBlob { get; set; } = "";
    public bool AutoConnect { get; set; }
    public string? Host { get; set; }
    public int? Port { get; set; }
}

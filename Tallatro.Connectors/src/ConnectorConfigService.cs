/*
 * Turns connector settings into server records and back. The secret fields (API key, API secret,
 * password and the extra map) are serialized to JSON and sealed with the data protector before
 * upload, while host, port and auto-connect travel in the clear. Every record read back, whether
 * from LoadAllAsync or SaveAsync, passes through Decrypt. Decrypt unseals the blob and merges it
 * with the server's fields. Any failure there yields empty secrets, so a record that cannot be
 * unsealed still loads.
 */
using Microsoft.AspNetCore.DataProtection;
using Tallatro.Client.Api;
using Tallatro.Connectors.Abstractions;
using Tallatro.Shared.DTOs.Connectors;

namespace Tallatro.Connectors;

/// <summary>
/// Управление хранимыми в базе конфигурациями коннекторов. Секреты перед записью
/// на сервер шифруются ключом защиты данных (<see cref="IDataProtector"/>),
/// после чтения — расшифровываются здесь же, то есть <b>только локально</b>. На сервере
/// лежит непрозрачная строка.
/// </summary>
public sealed class ConnectorConfigService
{
    private readonly IConnectorCredentialsApi _api;
    private readonly IDataProtector _protector;

    // «Цель» назначения ключа: смена строки = сброс ключей.
    private const string ProtectorPurpose = "Tallatro.ConnectorCredentials";

    public ConnectorConfigService(IConnectorCredentialsApi api, IDataProtectionProvider dataProtection)
    {
        _api = api;
        // The protector is bound to ProtectorPurpose, so a blob sealed under a different purpose
        // string fails to unprotect and falls into Decrypt's empty-secrets branch.
        _protector = dataProtection.CreateProtector(ProtectorPurpose);
    }

    public async Task<List<ConnectorConfig>> LoadAllAsync()
        => (await _api.GetAllAsync()).Select(Decrypt).ToList();

    public async Task<ConnectorConfig> SaveAsync(
        int adapterId,
        bool autoConnect,
        string? apiKey = null,
        string? apiSecret = null,
        string? password = null,
        string? host = null,
        int? port = null,
        Dictionary<string, string>? extra = null)
    {
        // Host and port are left out of the sealed payload and go in the DTO instead. A null extra
        // becomes an empty dictionary, so the payload always carries a map.
        string payload = System.Text.Json.JsonSerializer.Serialize(new ConnectorSecretPayload
        {
            ApiKey = apiKey,
            ApiSecret = apiSecret,
            Password = password,
            Extra = extra ?? [],
        });

        string encrypted = _protector.Protect(payload);

        var dto = await _api.CreateAsync(new ConnectorCredentialCreateDto
        {
            AdapterId = adapterId,
            EncryptedBlob = encrypted,
            AutoConnect = autoConnect,
            Host = host,
            Port = port,
        });

        // The record the server returns is decrypted instead of echoing the arguments, so the
        // result carries the server-assigned Id and adapter name.
        return Decrypt(dto);
    }

    public Task DeleteAsync(int credentialId) => _api.DeleteAsync(credentialId);

    // ── Расшифровка ───────────────────────────────────────────────────────────

    private ConnectorConfig Decrypt(ConnectorCredentialDto dto)
    {
        ConnectorSecretPayload secrets;

        try
        {
            string json = _protector.Unprotect(dto.EncryptedBlob);
            // A JSON literal null deserializes to null; the fallback turns it into empty secrets
            // rather than a null reference.
            secrets = System.Text.Json.JsonSerializer.Deserialize<ConnectorSecretPayload>(json) ?? new();
        }
        catch
        {
            // Секреты не удалось расшифровать — возвращаем пустые.
            secrets = new ConnectorSecretPayload();
        }

        // Type is cast straight from the server's integer adapter type.
        return new ConnectorConfig
        {
            Id = dto.Id,
            DisplayName = dto.AdapterName,
            Type = (ConnectorType)dto.AdapterType,
            Host = dto.Host,
            Port = dto.Port,
            ApiKey = secrets.ApiKey,
            ApiSecret = secrets.ApiSecret,
            Password = secrets.Password,
            Extra = secrets.Extra,
            AutoConnect = dto.AutoConnect,
        };
    }
}

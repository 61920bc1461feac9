namespace Tallatro.Connectors.Abstractions;

/// <summary>Настройки одного подключения, секреты уже расшифрованы.</summary>
public sealed class ConnectorConfig
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public ConnectorType Type { get; set; }
    public string? Host { get; set; }
    public int? Port { get; set; }
    public string? ApiKey { get; set; }
    public string? ApiSecret { get; set; }
    public string? Password { get; set; }
    public Dictionary<string, string> Extra { get; set; } = [];
    public bool AutoConnect { get; set; }
}

/// <summary>Секреты коннектора: в таком виде шифруются и хранятся на сервере.</summary>
public sealed class ConnectorSecretPayload
{
    public string? ApiKey { get; set; }
    public string? ApiSecret { get; set; }
    public string? Password { get; set; }
    public Dictionary<string, string> Extra { get; set; } = [];
}

/// <summary>Состояние коннектора для отображения.</summary>
public sealed class ConnectorStatus
{
    public int ConnectorId { get; init; }
    public string DisplayName { get; init; } = string.Empty;
    public ConnectorType Type { get; init; }
    public ConnectionState State { get; init; }
    public string? ErrorMessage { get; init; }
    public DateTimeOffset? ConnectedAt { get; init; }
    public long TradesReceived { get; init; }
}

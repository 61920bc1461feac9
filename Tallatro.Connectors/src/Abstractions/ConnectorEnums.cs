namespace Tallatro.Connectors.Abstractions;

/// <summary>Тип коннектора; числа совпадают с типом адаптера на сервере.</summary>
public enum ConnectorType
{
    Quik = 0,
    Binance = 1,
    TallatroReal = 2,
}

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Reconnecting,
    Error,
    Disabled,
    NotConfigured,
}

public enum TradeDirection
{
    Buy,
    Sell,
}

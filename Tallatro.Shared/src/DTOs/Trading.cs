namespace Tallatro.Shared.DTOs.Trading;

public class CurrencyDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public class TradingAdapterDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// AdapterType is a plain int, the same as ConnectorCredentialDto.AdapterType.
    /// </summary>
    public int AdapterType { get; set; }
    public bool IsEnabled { get; set; }
}

public class TradingRobotDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public bool IsEnabled { get; set; }
    public string? Code { get; set; }
    public string? Description { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

/// <summary>
/// Create and update carry no timestamps. CreatedAt and UpdatedAt come only on the read DTO.
/// </summary>
public class TradingRobotCreateDto
{
    public string Name { get; set; } = "";
    public bool IsEnabled { get; set; }
    public string? Code { get; set; }
    public string? Description { get; set; }
}

public class TradingRobotUpdateDto
{
    public string Name { get; set; } = "";
    public bool IsEnabled { get; set; }
    public string? Code { get; set; }
    public string? Description { get; set; }
}

public class RobotInstrumentSettingDto
{
    public int Id { get; set; }
    public int RobotId { get; set; }
    public int AccountId { get; set; }
    public int SecurityId { get; set; }
    /// <summary>
    /// The position and order limits are required decimals. The daily loss limits are nullable and
    /// may be left unset.
    /// </summary>
    public decimal MaxPositionQty { get; set; }
    public decimal MaxOrderQty { get; set; }
    public decimal? MaxDailyLossMoney { get; set; }
    /// <summary>
    /// Money and percent loss limits are separate fields, so either, both or neither may be
    /// present.
    /// </summary>
    public decimal? MaxDailyLossPercent { get; set; }
    public bool IsEnabled { get; set; }
    /// <summary>
    /// Long and short permissions are independent flags rather than one direction value.
    /// </summary>
    public bool IsLongAllowed { get; set; }
    public bool IsShortAllowed { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class RobotInstrumentSettingCreateDto
{
    public int RobotId { get; set; }
    public int AccountId { get; set; }
    public int SecurityId { get; set; }
    public decimal MaxPositionQty { get; set; }
    public decimal MaxOrderQty { get; set; }
    public decimal? MaxDailyLossMoney { get; set; }
    public decimal? MaxDailyLossPercent { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsLongAllowed { get; set; }
    public bool IsShortAllowed { get; set; }
}

public class RobotInstrumentSettingUpdateDto
{
    public int RobotId { get; set; }
    public int AccountId { get; set; }
    public int SecurityId { get; set; }
    public decimal MaxPositionQty { get; set; }
    public decimal MaxOrderQty { get; set; }
    public decimal? MaxDailyLossMoney { get; set; }
    public decimal? MaxDailyLossPercent { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsLongAllowed { get; set; }
    public bool IsShortAllowed { get; set; }
}

public class RobotTradeDto
{
    public long Id { get; set; }
    public int RobotId { get; set; }
    public int AccountId { get; set; }
    public int SecurityId { get; set; }
    /// <summary>
    /// Side is free text, not an enum, so it holds whatever string the server sends.
    /// </summary>
    public string Side { get; set; } = "";
    public decimal Quantity { get; set; }
    public decimal Price { get; set; }
    public decimal Commission { get; set; }
    /// <summary>
    /// Commission is always present. Fee is nullable and kept apart from it.
    /// </summary>
    public decimal? Fee { get; set; }
    public DateTime ExecutedAt { get; set; }
    /// <summary>
    /// Both external ids are nullable, so a trade may have no broker-side identifiers.
    /// </summary>
    public string? ExternalOrderId { get; set; }
    public string? ExternalTradeId { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class RobotPositionDto
{
    public long Id { get; set; }
    public int RobotId { get; set; }
    public int AccountId { get; set; }
    public int SecurityId { get; set; }
    public decimal Quantity { get; set; }
    public decimal AveragePrice { get; set; }
    public decimal RealizedPnL { get; set; }
    public decimal UnrealizedPnL { get; set; }
    public decimal DailyPnL { get; set; }
    public DateTime OpenedAt { get; set; }
    /// <summary>
    /// ClosedAt is nullable, while OpenedAt is always set.
    /// </summary>
    public DateTime? ClosedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class RobotDailyResultDto
{
    public long Id { get; set; }
    public int RobotId { get; set; }
    public int AccountId { get; set; }
    /// <summary>
    /// SecurityId is nullable here, unlike trades and positions, which always carry one.
    /// </summary>
    public int? SecurityId { get; set; }
    public DateTime Date { get; set; }
    public decimal RealizedPnL { get; set; }
    public decimal UnrealizedPnL { get; set; }
    public decimal Commission { get; set; }
    public decimal MaxDrawdown { get; set; }
    /// <summary>
    /// TradesCount is an int, while the money totals are decimals.
    /// </summary>
    public int TradesCount { get; set; }
    public DateTime CreatedAt { get; set; }
}

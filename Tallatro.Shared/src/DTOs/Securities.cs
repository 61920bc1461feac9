namespace Tallatro.Shared.DTOs.Securities;

public class SecurityDto
{
    public int Id { get; set; }
    /// <summary>
    /// StockId is the only non-nullable reference. The company, board, sector and type links may be
    /// absent.
    /// </summary>
    public int StockId { get; set; }
    public int? CompanyId { get; set; }
    public int? BoardId { get; set; }
    public int? SectorId { get; set; }
    public int? TypeId { get; set; }
    public string? Ticker { get; set; }
    public string? Name { get; set; }
    public string? ShortName { get; set; }
    public string? ISIN { get; set; }
    public string? Description { get; set; }
    public string? LatName { get; set; }
    public string? RegNumber { get; set; }
    /// <summary>
    /// The nullable numeric fields let "unknown" stay distinct from zero.
    /// </summary>
    public long? IssueSize { get; set; }
    /// <summary>
    /// Prices are decimal, so values like 0.1 are held exactly without binary rounding.
    /// </summary>
    public decimal? PrevClose { get; set; }
    public decimal? LastPrice { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class SecurityCreateDto
{
    public int StockId { get; set; }
    public int? CompanyId { get; set; }
    public int? BoardId { get; set; }
    public int? SectorId { get; set; }
    public int? TypeId { get; set; }
    public string? Ticker { get; set; }
    public string? Name { get; set; }
    public string? ShortName { get; set; }
    public string? ISIN { get; set; }
    public string? Description { get; set; }
    public string? LatName { get; set; }
    public string? RegNumber { get; set; }
    public long? IssueSize { get; set; }
    public decimal? PrevClose { get; set; }
    public decimal? LastPrice { get; set; }
}

/// <summary>
/// Update mirrors SecurityCreateDto field for field, including the nullable links and prices.
/// </summary>
public class SecurityUpdateDto
{
    public int StockId { get; set; }
    public int? CompanyId { get; set; }
    public int? BoardId { get; set; }
    public int? SectorId { get; set; }
    public int? TypeId { get; set; }
    public string? Ticker { get; set; }
    public string? Name { get; set; }
    public string? ShortName { get; set; }
    public string? ISIN { get; set; }
    public string? Description { get; set; }
    public string? LatName { get; set; }
    public string? RegNumber { get; set; }
    public long? IssueSize { get; set; }
    public decimal? PrevClose { get; set; }
    public decimal? LastPrice { get; set; }
}

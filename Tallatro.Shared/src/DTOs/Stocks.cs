namespace Tallatro.Shared.DTOs.Stocks;

public class StockDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// The create and update shapes hold just a Name, with no Id.
/// </summary>
public class StockCreateDto
{
    public string Name { get; set; } = "";
}

public class StockUpdateDto
{
    public string Name { get; set; } = "";
}

namespace Tallatro.Connectors.Abstractions
{
    public sealed class BrokerTrade
    {
        public string TradeId { get; set; } = string.Empty;
        public string OrderId { get; set; } = string.Empty;
        public string Ticker { get; set; } = string.Empty;
        public string Market { get; set; } = string.Empty;
        public string AccountId { get; set; } = string.Empty;
        public TradeDirection Direction { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal Value { get; set; }
        public decimal Commission { get; set; }
        public bool IsMaker { get; set; }
        public DateTime Time { get; set; }
        public int ConnectorId { get; set; }
        public string ConnectorName { get; set; } = string.Empty;
    }

    public sealed class BrokerPosition
    {
        /// <summary>Коннектор, счёт и инструмент: одна запись на позицию.</summary>
        public string Key => $"{ConnectorId}:{AccountId}:{Ticker}";

        public string Ticker { get; set; } = string.Empty;
        public string Market { get; set; } = string.Empty;
        public string AccountId { get; set; } = string.Empty;
        public string ClientCode { get; set; } = string.Empty;
        public decimal Quantity { get; set; }
        public decimal AveragePrice { get; set; }
        public decimal LastPrice { get; set; }
        public decimal PrevClose { get; set; }
        public decimal PointValue { get; set; }
        public int ConnectorId { get; set; }
        public string ConnectorName { get; set; } = string.Empty;
        public DateTime UpdatedAt { get; set; }
    }
}

namespace Tallatro.Shared.Models
{
    /// <summary>Денежный лимит (фондование) счёта.</summary>
    public sealed class BrokerFund
    {
        public string Tag { get; set; } = string.Empty;
        public string CurrCode { get; set; } = string.Empty;
        public string AccountId { get; set; } = string.Empty;
        public string FirmId { get; set; } = string.Empty;
        public int LimitKind { get; set; }
        public decimal CurrentBalance { get; set; }
        public decimal Available { get; set; }
        public decimal Locked { get; set; }
        public decimal OpenBalance { get; set; }
        public decimal OpenLimit { get; set; }
        public int ConnectorId { get; set; }
        public string ConnectorName { get; set; } = string.Empty;
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>Снимок счёта: входящие и текущие активы, P&amp;L.</summary>
    public sealed class BrokerPortfolio
    {
        public string AccountId { get; set; } = string.Empty;
        public string FirmId { get; set; } = string.Empty;
        public decimal InAssets { get; set; }
        public decimal CurrentAssets { get; set; }
        public decimal ProfitLoss { get; set; }
        public int ConnectorId { get; set; }
        public string ConnectorName { get; set; } = string.Empty;
        public DateTime UpdatedAt { get; set; }
    }
}

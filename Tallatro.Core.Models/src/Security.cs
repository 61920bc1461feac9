/*
 * Describes a tradable security that belongs to one stock. It can also link by id to a company,
 * board, sector and security type. It carries descriptive and registration fields plus the
 * previous close and last prices. Each nullable id has a matching nullable navigation property,
 * and Stock is the only required reference.
 */
using System;

namespace Tallatro.Core.Models
{
    public class Security
    {
        public int Id { get; set; }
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

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }

        // Навигационные
        public Stock Stock { get; set; } = null!;
        public Company? Company { get; set; }
        public Board? Board { get; set; }
        public Sector? Sector { get; set; }
        public SecurityType? Type { get; set; }
    }
}

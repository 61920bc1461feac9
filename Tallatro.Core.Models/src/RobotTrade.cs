using System;

namespace Tallatro.Core.Models
{
    /// <summary>
    /// One executed trade. Side is a plain string that defaults to empty, so an unset trade is
    /// neither "B" nor "S".
    /// </summary>
    public class RobotTrade
    {
        public long Id { get; set; }

        // FK → trading.robots
        public int RobotId { get; set; }
        public TradingRobot Robot { get; set; } = null!;

        // FK → trading.accounts
        public int AccountId { get; set; }
        public TradingAccount Account { get; set; } = null!;

        // FK → security.securities
        public int SecurityId { get; set; }
        public Security Security { get; set; } = null!;

        // Сделка
        public string Side { get; set; } = "";         // "B" — покупка, "S" — продажа
        public decimal Quantity { get; set; }          // Количество (в минимальных лотах)
        public decimal Price { get; set; }             // Цена сделки (в валюте инструмента)
        public decimal Commission { get; set; }        // Комиссия по сделке
        /// <summary>
        /// Nullable while Commission is not, so a missing fee stays distinct from a zero fee.
        /// </summary>
        public decimal? Fee { get; set; }              // Доп. сборы/налоги (если нужно)

        // Биржевые данные
        public DateTime ExecutedAt { get; set; }       // Дата и время сделки
        /// <summary>
        /// Both external IDs are nullable, so a trade can be stored without terminal identifiers.
        /// </summary>
        public string? ExternalOrderId { get; set; }   // ID ордера в терминале/биржевом API
        public string? ExternalTradeId { get; set; }   // ID сделки в терминале/биржевом API

        // Системное
        public DateTime CreatedAt { get; set; }
    }
}

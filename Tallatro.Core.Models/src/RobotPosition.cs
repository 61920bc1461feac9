using System;

namespace Tallatro.Core.Models
{
    /// <summary>
    /// Net position of one robot on one account in one security; the sign of Quantity gives the
    /// direction.
    /// </summary>
    public class RobotPosition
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

        // Позиция
        // Нетто объём: >0 long, <0 short, 0 — позиция закрыта
        public decimal Quantity { get; set; }

        // Средняя цена входа с учётом накопленной позиции
        public decimal AveragePrice { get; set; }

        // PnL
        public decimal RealizedPnL { get; set; }
        public decimal UnrealizedPnL { get; set; }
        public decimal DailyPnL { get; set; }

        // Times
        public DateTime OpenedAt { get; set; }
        /// <summary>
        /// Nullable, unlike OpenedAt, so a position can exist without a close time.
        /// </summary>
        public DateTime? ClosedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}

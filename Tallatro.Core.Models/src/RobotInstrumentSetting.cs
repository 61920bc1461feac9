/*
 * Holds the trading limits that one robot applies on one account for one security. The limits are
 * maximum position and order quantities, optional daily loss caps in money or percent, and flags
 * for enabling the instrument and for allowing long or short trades.
 */
using System;

namespace Tallatro.Core.Models
{
    public class RobotInstrumentSetting
    {
        public int Id { get; set; }

        // FK → trading.robots
        public int RobotId { get; set; }
        public TradingRobot Robot { get; set; } = null!;

        // FK → trading.accounts
        public int AccountId { get; set; }
        public TradingAccount Account { get; set; } = null!;

        // FK → security.securities
        public int SecurityId { get; set; }
        public Security Security { get; set; } = null!;

        // Ограничения и риск-настройки
        public decimal MaxPositionQty { get; set; }
        public decimal MaxOrderQty { get; set; }
        public decimal? MaxDailyLossMoney { get; set; }
        public decimal? MaxDailyLossPercent { get; set; }

        /// <summary>
        /// New settings start enabled, with both directions allowed until changed.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public bool IsLongAllowed { get; set; } = true;
        public bool IsShortAllowed { get; set; } = true;

        // Системные поля
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}

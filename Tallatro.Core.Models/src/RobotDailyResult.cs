using System;

namespace Tallatro.Core.Models
{
    /// <summary>
    /// Totals for one robot on one account over one day, either per instrument or for the whole
    /// account.
    /// </summary>
    public class RobotDailyResult
    {
        public long Id { get; set; }

        // FK → trading.robots
        public int RobotId { get; set; }
        /// <summary>
        /// null! only silences nullable warnings; Robot stays null until assigned or loaded.
        /// </summary>
        public TradingRobot Robot { get; set; } = null!;

        // FK → trading.accounts
        public int AccountId { get; set; }
        public TradingAccount Account { get; set; } = null!;

        // FK → security.securities (NULL ⇒ итог по счёту в целом)
        public int? SecurityId { get; set; }
        public Security? Security { get; set; }

        // Дата (день, за которую считаем итог)
        public DateTime Date { get; set; }

        // Финансовые метрики
        public decimal RealizedPnL { get; set; }
        public decimal UnrealizedPnL { get; set; }
        public decimal Commission { get; set; }
        public decimal MaxDrawdown { get; set; }

        // Доп. статистика
        public int TradesCount { get; set; }

        // Системное поле
        public DateTime CreatedAt { get; set; }
    }
}

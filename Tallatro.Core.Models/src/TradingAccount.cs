/*
 * Describes a trading account reached through one adapter and held in one currency, optionally run
 * by one robot. It gathers that account's instrument settings, trades, positions and daily
 * results.
 */
using System;
using System.Collections.Generic;

namespace Tallatro.Core.Models
{
    public class TradingAccount
    {
        public int Id { get; set; }

        // Адаптер и привязка к терминалу/банку
        public int AdapterId { get; set; }
        public TradingAdapter Adapter { get; set; } = null!;

        public string Name { get; set; } = "";
        public int CurrencyId { get; set; }
        public Currency Currency { get; set; } = null!;
        public string? ExternalAccountId { get; set; }

        // Робот (торговая логика), управляющий этим счётом
        public int? RobotId { get; set; }
        public TradingRobot? Robot { get; set; }

        /// <summary>
        /// Accounts start active by default.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Each collection starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public ICollection<RobotInstrumentSetting> InstrumentSettings { get; set; } = new List<RobotInstrumentSetting>();
        public ICollection<RobotTrade> Trades { get; set; } = new List<RobotTrade>();
        public ICollection<RobotPosition> Positions { get; set; } = new List<RobotPosition>();
        public ICollection<RobotDailyResult> DailyResults { get; set; } = new List<RobotDailyResult>();
    }
}

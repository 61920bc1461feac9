/*
 * Describes a trading robot by name, with an optional code and description. It lists the accounts
 * linked to it together with the instrument settings, trades, positions and daily results recorded
 * for it.
 */
using System;
using System.Collections.Generic;

namespace Tallatro.Core.Models
{
    public class TradingRobot
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Robots start enabled unless set otherwise.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public string? Code { get; set; }
        public string? Description { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public ICollection<TradingAccount> Accounts { get; set; } = new List<TradingAccount>();
        public ICollection<RobotInstrumentSetting> InstrumentSettings { get; set; } = new List<RobotInstrumentSetting>();
        public ICollection<RobotTrade> Trades { get; set; } = new List<RobotTrade>();
        public ICollection<RobotPosition> Positions { get; set; } = new List<RobotPosition>();
        public ICollection<RobotDailyResult> DailyResults { get; set; } = new List<RobotDailyResult>();
    }
}

/*
 * Turns ApiRoute values into relative path segments read from configuration. From binds the
 * "Routes" section into a string dictionary, Get(ApiRoute) maps the enum to its key, and
 * Get(string) looks that key up, rejects missing or blank entries, and strips surrounding
 * whitespace and slashes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace Tallatro.Routing;

public enum ApiRoute
{
    Auth,
    Users,
    Roles,
    Companies,
    Sectors,
    TypeEvents,
    Events,
    Candles,
    Stocks,
    Boards,
    SecurityTypes,
    Securities,
    Projects,
    LogTypes,
    Logs,
    TradingRobots,
    TradingAdapters,
    TradingAccounts,
    RobotTrades,
    RobotInstrumentSettings,
    Currencies,
    RobotPositions,
    RobotDailyResults,
    ConnectorCredentials,
}

public class ApiRoutesOptions
{
    /// <summary>
    /// Keys are matched case-sensitively, because the dictionary uses the default string comparer.
    /// </summary>
    public Dictionary<string, string> Routes { get; init; } = [];

    /// <summary>
    /// A value outside the listed members, such as a cast integer, throws
    /// ArgumentOutOfRangeException before any lookup.
    /// </summary>
    public string Get(ApiRoute route) => route switch
    {
        ApiRoute.Auth             => Get("auth"),
        ApiRoute.Users            => Get("users"),
        ApiRoute.Roles            => Get("roles"),
        ApiRoute.Companies        => Get("companies"),
        ApiRoute.Sectors          => Get("sectors"),
        ApiRoute.Events           => Get("events"),
        ApiRoute.TypeEvents       => Get("typeEvents"),
        ApiRoute.Candles          => Get("candles"),
        ApiRoute.Stocks           => Get("stocks"),
        ApiRoute.Boards           => Get("boards"),
        ApiRoute.SecurityTypes    => Get("securityTypes"),
        ApiRoute.Securities       => Get("securities"),
        ApiRoute.Projects         => Get("projects"),
        ApiRoute.LogTypes         => Get("logTypes"),
        ApiRoute.Logs             => Get("logs"),
        ApiRoute.TradingRobots    => Get("tradingRobots"),
        ApiRoute.TradingAdapters  => Get("tradingAdapters"),
        ApiRoute.TradingAccounts  => Get("tradingAccounts"),
        ApiRoute.RobotTrades      => Get("robotTrades"),
        ApiRoute.RobotInstrumentSettings => Get("robotInstrumentSettings"),
        ApiRoute.Currencies       => Get("currencies"),
        ApiRoute.RobotPositions      => Get("robotPositions"),
        ApiRoute.RobotDailyResults   => Get("robotDailyResults"),
        ApiRoute.ConnectorCredentials => Get("connectorCredentials"),
        _ => throw new ArgumentOutOfRangeException(nameof(route))
    };

    public string Get(string key)
    {
        if (!Routes.TryGetValue(key, out var r) || string.IsNullOrWhiteSpace(r))
            throw new InvalidOperationException($"Route '{key}' is not configured.");

        // Whitespace is trimmed before slashes, so " /users/ " becomes "users", and "//logs//"
        // becomes "logs".
        return r.Trim().Trim('/');
    }

    public static ApiRoutesOptions From(IConfiguration config)
    {
        var o = new ApiRoutesOptions();
        // An absent section leaves the dictionary empty, so the error only appears when Get is
        // called.
        config.GetSection("Routes").Bind(o.Routes);
        return o;
    }
}

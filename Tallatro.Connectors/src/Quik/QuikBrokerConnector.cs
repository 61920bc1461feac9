/*
 * Connects to a local QUIK terminal through QuikSharp and turns its data into the shared broker
 * models. Money limits become funds, portfolio info becomes portfolios, depo limits and futures
 * holdings become positions, and trades become broker trades, each handed to the base class's
 * Publish methods. ConnectAsync starts a background task that opens the link, subscribes to the
 * trade and money-limit events, loads snapshots in a fixed order and then starts a five-second
 * monitor. Three collections hold shared state: the trade ids already published, the
 * account:ticker keys of positions last seen, and a map from futures trading account to client
 * code. Portfolio loading fills that map, and position and trade mapping read it.
 */
using Microsoft.Extensions.Logging;
using QuikSharp;
using QuikSharp.DataStructures;
using QuikSharp.DataStructures.Transaction;
using Tallatro.Connectors.Abstractions;
using Tallatro.Shared.Models;
using System.Collections.Concurrent;
using System.Globalization;

namespace Tallatro.Connectors.Quik
{
    public sealed class QuikBrokerConnector : ConnectorBase
    {
        /// <summary>
        /// The live QuikSharp client. It is null before the first connect and after disconnect or
        /// dispose, and every loader checks for null before using it.
        /// </summary>
        private QuikSharp.Quik? _quik;
        /// <summary>
        /// Cancels the position monitor loop. StartMonitor replaces it and StopMonitor sets it to
        /// null.
        /// </summary>
        private CancellationTokenSource? _monitorCts;
        /// <summary>
        /// Local port of the QUIK Lua bridge, taken from the config and falling back to 34130 when
        /// none is set.
        /// </summary>
        private int Port => Config.Port ?? 34130;
        /// <summary>
        /// TradeNum strings already published, locked on use because history replay and live events
        /// can add to it at the same time.
        /// </summary>
        private readonly HashSet<string> _publishedTradeIds = new();
        /// <summary>
        /// Keys of the form client:ticker, such as 12345:SBER, for positions published with a
        /// nonzero quantity in the last snapshot. They are used to detect positions that have
        /// disappeared.
        /// </summary>
        private readonly HashSet<string> _knownPositionKeys = new();
        /// <summary>
        /// Maps a futures trading account to the numeric client code of its portfolio, ignoring
        /// case. LoadPortfoliosAsync fills it, and futures holdings and trades read it so they are
        /// filed under the client account. It is concurrent because trade events read it from other
        /// threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _futAccountToClient = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Class codes passed, joined by commas, to GetSecurityClass when finding where a depo
        /// security trades.
        /// </summary>
        private static readonly string[] EquityClasses = ["TQBR", "TQOB", "TQCB", "TQTF", "TQIF", "TQOD", "FQBR", "EQOB", "EQRP"];
        public QuikBrokerConnector(ConnectorConfig config,
            Microsoft.Extensions.Logging.ILogger<QuikBrokerConnector> logger)
            : base(config, logger) { }
        public override Task ConnectAsync(CancellationToken ct = default)
        {
            // A second call while connecting or connected is ignored, so a reconnect from the
            // monitor and a user's connect do not both proceed once the state has changed.
            if (State is ConnectionState.Connected or ConnectionState.Connecting)
                return Task.CompletedTask;
            SetState(ConnectionState.Connecting);
            // Cleared so that an error from an earlier attempt is not shown while this attempt
            // runs.
            LastError = null;
            // Connecting runs in the background and the method returns at once; callers observe
            // the result only through State and LastError. A token cancelled before the task runs
            // returns the state to Disconnected; it does not cancel a connect in progress.
            _ = Task.Run(async () =>
            {
                if (ct.IsCancellationRequested) { SetState(ConnectionState.Disconnected); return; }
                try
                {
                    // A client from an earlier attempt is detached and stopped first, so its
                    // events are not delivered to the handlers twice. A failing StopService is
                    // ignored.
                    if (_quik is not null)
                    {
                        _quik.Events.OnTrade -= OnQuikTrade; _quik.Events.OnMoneyLimit -= OnQuikMoneyLimit;
                        try { _quik.StopService(); } catch { }
                        _quik = null;
                    }
                    // Always the loopback host; only the port comes from the config.
                    _quik = new QuikSharp.Quik(Port, new InMemoryStorage(), "127.0.0.1");
                    _quik.Events.OnTrade += OnQuikTrade; _quik.Events.OnMoneyLimit += OnQuikMoneyLimit;
                    // IsConnected is bounded to 15 seconds. When that expires, WaitAsync throws
                    // OperationCanceledException, which is reported as the timeout below.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                    if (await _quik.Service.IsConnected().WaitAsync(cts.Token))
                    {
                        ConnectedAt = DateTimeOffset.UtcNow; SetState(ConnectionState.Connected);
                        Logger.LogInformation("[{Name}] Подключен", Config.DisplayName);
                        // Order matters: portfolios fill the futures account map before positions
                        // and historical trades read it, and the monitor starts last so its first
                        // refresh follows a full snapshot. Each loader catches its own errors, so
                        // one failing source does not stop the rest.
                        await LoadMoneyLimitsExAsync(); await LoadPortfoliosAsync(); await RefreshPositionsSnapshotAsync(); await LoadHistoricalTradesAsync(); StartMonitor();
                    }
                    else { LastError = "QUIK не подключён к брокеру"; SetState(ConnectionState.Error); }
                }
                catch (OperationCanceledException)
                {
                    // Reached through the 15-second timeout, since ct is not passed into the wait.
                    LastError = "Таймаут — проверьте что QUIK запущен и Lua-скрипт включён"; SetState(ConnectionState.Error);
                }
                catch (Exception ex) { LastError = ex.Message; SetState(ConnectionState.Error); Logger.LogError(ex, "[{Name}] Ошибка подключения", Config.DisplayName); }
            });
            return Task.CompletedTask;
        }
        /// <summary>
        /// Publishes one fund per non-null money-limit row as a startup snapshot; later changes
        /// arrive through OnQuikMoneyLimit. Errors are logged as warnings and do not stop the
        /// connect.
        /// </summary>
        private async Task LoadMoneyLimitsExAsync()
        {
            if (_quik is null) return;
            try
            {
                var limits = await _quik.Trading.GetMoneyLimits();
                if (limits is null || limits.Count == 0)
                {
                    Logger.LogInformation("[{Name}] Денежных лимитов нет в таблице QUIK", Config.DisplayName);
                    return;
                }
                var count = 0;
                foreach (var limit in limits)
                {
                    if (limit is null) continue; PublishFund(MapMoneyLimitEx(limit)); count++;
                }
                Logger.LogInformation("[{Name}] Загружено {Count} денежных лимитов (снимок)", Config.DisplayName, count);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "[{Name}] Не удалось загрузить денежные лимиты", Config.DisplayName);
            }
        }
        /// <summary>
        /// Live money-limit event handler. Exceptions are caught and logged so that a bad row does
        /// not escape into QuikSharp's event dispatch.
        /// </summary>
        private void OnQuikMoneyLimit(MoneyLimitEx limit)
        {
            try { PublishFund(MapMoneyLimitEx(limit)); }
            catch (Exception ex)
            {
                Logger.LogError(ex, "[{Name}] Ошибка обработки OnMoneyLimit", Config.DisplayName);
            }
        }
        /// <summary>
        /// Available is the current balance minus the locked amount, so a balance of 1000 with 250
        /// locked gives 750. Null strings become empty, so consumers always get non-null text.
        /// </summary>
        private BrokerFund MapMoneyLimitEx(MoneyLimitEx limit)
        {
            var available = (decimal)(limit.CurrentBal - limit.Locked);
            return new BrokerFund
            {
                Tag = limit.Tag ?? string.Empty,
                CurrCode = limit.CurrCode ?? string.Empty,
                AccountId = limit.ClientCode ?? string.Empty,
                FirmId = limit.FirmId ?? string.Empty,
                LimitKind = limit.LimitKind,
                CurrentBalance = (decimal)limit.CurrentBal,
                Available = available,
                Locked = (decimal)limit.Locked,
                OpenBalance = (decimal)limit.OpenBal,
                OpenLimit = (decimal)limit.OpenLimit,
                ConnectorId = Config.Id,
                ConnectorName = Config.DisplayName,
                UpdatedAt = DateTime.UtcNow,
            };
        }
        /// <summary>
        /// Загружает данные портфелей (firm, clientCode) из GetMoneyLimits
        /// и публикует BrokerPortfolio для каждого уникального аккаунта.
        /// </summary>
        private async Task LoadPortfoliosAsync()
        {
            if (_quik is null) return;
            try
            {
                var limits = await _quik.Trading.GetMoneyLimits();
                if (limits is null || limits.Count == 0) return;
                // Keeps only limit kind 0 rows whose client code parses as a long, with one firm
                // per client. DistinctBy keeps the first row seen for each code, so a client
                // listed under several currencies is queried once.
                var pairs = limits
                    .Where(l => l.LimitKind == 0 && long.TryParse(l.ClientCode, out _))
                    .Select(l => (firm: l.FirmId ?? string.Empty, client: l.ClientCode ?? string.Empty))
                    .DistinctBy(x => x.client).ToList();
                if (pairs.Count == 0)
                {
                    Logger.LogInformation("[{Name}] Нет числовых клиентских кодов для загрузки портфелей", Config.DisplayName);
                    return;
                }
                var published = 0;
                foreach (var (firm, client) in pairs)
                {
                    try
                    {
                        // Limit kind 0 asks for the securities portfolio. A null result skips the
                        // client without counting it.
                        var portfolio = await _quik.Trading.GetPortfolioInfoEx(firm, client, 0);
                        if (portfolio is null) continue;
                        PublishPortfolio(new BrokerPortfolio
                        {
                            AccountId = client,
                            FirmId = firm,
                            InAssets = ParseDecimal(portfolio.InAssets),
                            CurrentAssets = ParseDecimal(portfolio.AllAssets),
                            ProfitLoss = ParseDecimal(portfolio.ProfitLoss),
                            ConnectorId = Config.Id,
                            ConnectorName = Config.DisplayName,
                            UpdatedAt = DateTime.UtcNow,
                        });
                        published++;
                        // A second query with limit kind 1 is made only to read IsFutures, which
                        // holds the client's futures trading account. If it fails, the failure is
                        // logged on its own and the portfolio already published stays.
                        try
                        {
                            var fut = await _quik.Trading.GetPortfolioInfoEx(firm, client, 1);
                            var futAccount = fut?.IsFutures;
                            if (!string.IsNullOrWhiteSpace(futAccount))
                                _futAccountToClient[futAccount] = client;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex, "[{Name}] Не удалось получить is_futures для {Code}",
                                Config.DisplayName, client);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex, "[{Name}] Не удалось загрузить портфель {Code}", Config.DisplayName, client);
                    }
                }
                Logger.LogInformation("[{Name}] Загружено {Count} портфелей", Config.DisplayName, published);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "[{Name}] Не удалось загрузить портфели", Config.DisplayName);
            }
        }
        /// <summary>
        /// Turns QUIK's text numbers into decimals by dropping spaces and reading a comma as the
        /// decimal point, so 1 234,56 gives 1234.56. Null or unparsable input yields 0 rather than
        /// throwing.
        /// </summary>
        private static decimal ParseDecimal(object? value)
        {
            if (value == null) return 0m;
            var s = value.ToString()?.Replace(" ", "").Replace(",", ".") ?? "0";
            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0m;
        }
        /// <summary>
        /// Загружает исторические сделки через Trading.GetTrades
        /// и пропускает их через тот же OnQuikTrade что и для новых сделок
        /// </summary>
        private async Task<int> LoadHistoricalTradesAsync()
        {
            if (_quik is null) return 0;
            try
            {
                var trades = await _quik.Trading.GetTrades();
                if (trades is null || trades.Count == 0) return 0;
                // Every row goes through OnQuikTrade, whose id set drops trades that were already
                // published.
                foreach (var trade in trades)
                    OnQuikTrade(trade);
                Logger.LogInformation("[{Name}] Загружено {Count} исторических сделок", Config.DisplayName, trades.Count);
                // This counts rows fetched, including any that OnQuikTrade skipped as duplicates.
                return trades.Count;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "[{Name}] Не удалось загрузить исторические сделки", Config.DisplayName);
                return 0;
            }
        }
        /// <summary>
        /// Publishes the current depo and futures positions, then a zero-quantity row for each key
        /// seen last time but not now, so consumers learn that those positions closed.
        /// </summary>
        private async Task RefreshPositionsSnapshotAsync()
        {
            if (_quik is null) return;
            var current = new HashSet<string>();
            current.UnionWith(await LoadDepoPositionsAsync());
            current.UnionWith(await LoadFuturesPositionsAsync());
            var vanished = _knownPositionKeys.Except(current).ToList();
            foreach (var key in vanished)
            {
                // A key is split at its first colon, so 12345:SBER gives account 12345 and ticker
                // SBER. A key without a colon is skipped.
                var i = key.IndexOf(':');
                if (i < 0) continue;
                var account = key[..i];
                var ticker = key[(i + 1)..];
                PublishPosition(new BrokerPosition
                {
                    Ticker = ticker, Market = string.Empty, AccountId = account, ClientCode = string.Empty,
                    Quantity = 0m, AveragePrice = 0m, LastPrice = 0m,
                    ConnectorId = Config.Id, ConnectorName = Config.DisplayName, UpdatedAt = DateTime.UtcNow,
                });
            }
            // The known set is replaced, not merged, so a position that vanished is zeroed only
            // once. A load that fails returns the previously known keys, so an error zeroes no
            // position.
            _knownPositionKeys.Clear();
            _knownPositionKeys.UnionWith(current);
        }
        /// <summary>
        /// Returns the keys it published. On failure it returns those plus all previously known
        /// keys.
        /// </summary>
        private async Task<HashSet<string>> LoadDepoPositionsAsync()
        {
            var keys = new HashSet<string>();
            if (_quik is null) return keys;
            try
            {
                var limits = await _quik.Trading.GetDepoLimits();
                if (limits is null) return keys;
                // QUIK can return several depo rows for one client and security, and the row with
                // the largest absolute balance wins. For example, balances 0 and 100 for
                // 12345:SBER keep the row with 100.
                var byKey = new Dictionary<string, DepoLimitEx>();
                foreach (var l in limits)
                {
                    var sec = l.SecCode ?? string.Empty;
                    if (string.IsNullOrEmpty(sec)) continue;
                    var k = (l.ClientCode ?? string.Empty) + ":" + sec;
                    if (!byKey.TryGetValue(k, out var ex) ||
                        Math.Abs(l.CurrentBalance) > Math.Abs(ex.CurrentBalance))
                        byKey[k] = l;
                }
                var count = 0;
                foreach (var (key, limit) in byKey)
                {
                    var qty = (decimal)limit.CurrentBalance;
                    // Zero holdings are neither published nor added to keys, so a position that
                    // drops to zero is zeroed later by the vanished check.
                    if (qty == 0) continue;
                    // The class code is looked up per security from EquityClasses, falling back to
                    // TQBR. It is used for the price queries and as Market.
                    var classCode = await ResolveClassAsync(limit.SecCode ?? string.Empty);
                    var last = await GetLastPriceAsync(classCode, limit.SecCode ?? string.Empty);
                    var prev = await GetPrevCloseAsync(classCode, limit.SecCode ?? string.Empty, false);
                    keys.Add(key);
                    PublishPosition(new BrokerPosition
                    {
                        Ticker = limit.SecCode ?? string.Empty, Market = classCode,
                        AccountId = limit.ClientCode ?? string.Empty, ClientCode = limit.ClientCode ?? string.Empty,
                        Quantity = qty, AveragePrice = (decimal)limit.WaPositionPrice,
                        LastPrice = last, PrevClose = prev,
                        ConnectorId = Config.Id, ConnectorName = Config.DisplayName, UpdatedAt = DateTime.UtcNow,
                    });
                    count++;
                }
                Logger.LogInformation("[{Name}] Загружено {Count} depo-позиций (снимок)", Config.DisplayName, count);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "[{Name}] Не удалось загрузить depo-лимиты", Config.DisplayName);
                keys.UnionWith(_knownPositionKeys);
            }
            return keys;
        }
        /// <summary>
        /// Publishes each futures holding with a nonzero net position on class SPBFUT. On failure
        /// it returns the known keys, as the depo loader does.
        /// </summary>
        private async Task<HashSet<string>> LoadFuturesPositionsAsync()
        {
            var keys = new HashSet<string>();
            if (_quik is null) return keys;
            try
            {
                var holdings = await _quik.Trading.GetFuturesClientHoldings();
                if (holdings is null) return keys;
                var count = 0;
                foreach (var h in holdings)
                {
                    var net = (decimal)h.totalNet;
                    if (net == 0) continue;
                    var code = h.secCode ?? string.Empty;
                    var last = await GetLastPriceAsync("SPBFUT", code);
                    var prevClose = await GetPrevCloseAsync("SPBFUT", code, true);
                    // Falls back to 1 when the step parameters are missing.
                    var pointValue = await GetFuturesPointValueAsync("SPBFUT", code);
                    var futAccount = h.trdAccId ?? string.Empty;
                    // The futures account is replaced by its client code when LoadPortfoliosAsync
                    // mapped one; otherwise the raw account is used for both the key and the
                    // published row.
                    var clientAccount = _futAccountToClient.TryGetValue(futAccount, out var c)
                        && !string.IsNullOrEmpty(c) ? c : futAccount;
                    keys.Add(clientAccount + ":" + code);
                    PublishPosition(new BrokerPosition
                    {
                        Ticker = code, Market = "SPBFUT", AccountId = clientAccount, ClientCode = clientAccount,
                        Quantity = net, AveragePrice = (decimal)h.avrPosnPrice, LastPrice = last,
                        PrevClose = prevClose, PointValue = pointValue,
                        ConnectorId = Config.Id, ConnectorName = Config.DisplayName, UpdatedAt = DateTime.UtcNow,
                    });
                    count++;
                }
                Logger.LogInformation("[{Name}] Загружено {Count} фьючерсных позиций (снимок)", Config.DisplayName, count);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "[{Name}] Не удалось загрузить фьючерсные позиции", Config.DisplayName);
                keys.UnionWith(_knownPositionKeys);
            }
            return keys;
        }
        /// <summary>
        /// Asks QUIK which of the listed equity classes carries the security. An empty answer, a
        /// missing client or any exception gives TQBR.
        /// </summary>
        private async Task<string> ResolveClassAsync(string secCode)
        {
            if (_quik is null || string.IsNullOrEmpty(secCode))
                return "TQBR";
            try
            {
                var code = await _quik.Class.GetSecurityClass(string.Join(",", EquityClasses), secCode);
                return string.IsNullOrEmpty(code) ? "TQBR" : code;
            }
            catch { return "TQBR"; }
        }
        /// <summary>
        /// Reads LAST the same way GetParamDecimalAsync reads a parameter, except that an empty
        /// security code returns 0 without a query.
        /// </summary>
        private async Task<decimal> GetLastPriceAsync(string classCode, string secCode)
        {
            if (_quik is null || string.IsNullOrEmpty(secCode))
                return 0;
            try
            {
                var param = await _quik.Trading.GetParamEx(classCode, secCode, "LAST");
                if (param is null || string.IsNullOrWhiteSpace(param.ParamValue)) return 0;
                return decimal.TryParse(param.ParamValue.Replace(" ", "").Replace(",", "."),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Money per price point is STEPPRICE divided by SEC_PRICE_STEP, so a step of 10 points
        /// worth 13.5 gives 1.35. If either parameter is zero, missing or fails to load, 1 is
        /// returned.
        /// </summary>
        private async Task<decimal> GetFuturesPointValueAsync(string classCode, string secCode)
        {
            if (_quik is null || string.IsNullOrEmpty(secCode))
                return 1;
            try
            {
                var stepPrice = await GetParamDecimalAsync(classCode, secCode, "STEPPRICE");
                var priceStep = await GetParamDecimalAsync(classCode, secCode, "SEC_PRICE_STEP");
                if (stepPrice > 0 && priceStep > 0) return stepPrice / priceStep;
                return 1;
            }
            catch { return 1; }
        }
        /// <summary>
        /// For futures the previous settlement price is used when it is positive. Otherwise, and
        /// for all other securities, PREVPRICE is used, and either read yields 0 when unavailable.
        /// </summary>
        private async Task<decimal> GetPrevCloseAsync(string classCode, string secCode, bool isFutures)
        {
            if (isFutures)
            {
                var settle = await GetParamDecimalAsync(classCode, secCode, "PREVSETTLEPRICE");
                if (settle > 0) return settle;
            }
            return await GetParamDecimalAsync(classCode, secCode, "PREVPRICE");
        }
        /// <summary>
        /// Reads one QUIK parameter as a decimal with the same space and comma handling as
        /// ParseDecimal. A null client, empty value, parse failure or exception gives 0.
        /// </summary>
        private async Task<decimal> GetParamDecimalAsync(string classCode, string secCode, string paramName)
        {
            if (_quik is null) return 0;
            try
            {
                var param = await _quik.Trading.GetParamEx(classCode, secCode, paramName);
                if (param is null || string.IsNullOrWhiteSpace(param.ParamValue)) return 0;
                return decimal.TryParse(param.ParamValue.Replace(" ", "").Replace(",", "."),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Loops every 5 seconds while connected, running a 3-second IsConnected check and then a
        /// position snapshot refresh. A false answer or any exception sets Disconnected and calls
        /// ConnectAsync, which that state lets through, and this loop ends; a successful reconnect
        /// starts a new monitor.
        /// </summary>
        private void StartMonitor()
        {
            // An earlier loop is cancelled before a new token is made, so it stops at its next
            // check.
            _monitorCts?.Cancel();
            _monitorCts = new CancellationTokenSource();
            var token = _monitorCts.Token;
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested && State == ConnectionState.Connected)
                {
                    // Cancellation during the delay throws out of the loop and ends the task. The
                    // check below catches a state change that happened while waiting.
                    await Task.Delay(5000, token);
                    if (token.IsCancellationRequested || State != ConnectionState.Connected) break;
                    try
                    {
                        if (_quik is null) break;
                        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
                        var alive = await _quik.Service.IsConnected().WaitAsync(cts.Token);
                        if (!alive)
                        {
                            SetState(ConnectionState.Disconnected);
                            await ConnectAsync();
                            break;
                        }
                        await RefreshPositionsSnapshotAsync();
                    }
                    catch
                    {
                        SetState(ConnectionState.Disconnected);
                        await ConnectAsync();
                        break;
                    }
                }
            }, token);
        }
        private void StopMonitor() { _monitorCts?.Cancel(); _monitorCts = null; }
        /// <summary>
        /// The connection work is done in the ConnectAsync override, so this hook does nothing.
        /// </summary>
        protected override Task ConnectCoreAsync(CancellationToken ct)
        {
            return Task.CompletedTask;
        }
        /// <summary>
        /// Clears the position keys and the account map so that the next connect rebuilds them;
        /// published trade ids are kept.
        /// </summary>
        protected override Task DisconnectCoreAsync(CancellationToken ct)
        {
            StopMonitor();
            if (_quik is not null)
            {
                _quik.Events.OnTrade -= OnQuikTrade; _quik.Events.OnMoneyLimit -= OnQuikMoneyLimit;
                try { _quik.StopService(); } catch { }
                _quik = null; _knownPositionKeys.Clear(); _futAccountToClient.Clear();
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Runs the same teardown as DisconnectCoreAsync before the base class disposes.
        /// </summary>
        public override async ValueTask DisposeAsync()
        {
            StopMonitor();
            if (_quik is not null)
            {
                _quik.Events.OnTrade -= OnQuikTrade; _quik.Events.OnMoneyLimit -= OnQuikMoneyLimit;
                try { _quik.StopService(); } catch { }
                _quik = null; _knownPositionKeys.Clear(); _futAccountToClient.Clear();
            }
            await base.DisposeAsync();
        }
        /// <summary>
        /// Handles both live OnTrade events and replayed history, publishing each trade once with a
        /// computed commission and a client-level account.
        /// </summary>
        private void OnQuikTrade(Trade trade)
        {
            try
            {
                var quikTradeId = trade.TradeNum.ToString();
                // Trade ids are kept for the life of the connector and never cleared, so a trade
                // replayed by LoadHistoricalTradesAsync after a reconnect, or delivered both by
                // history and by the live OnTrade event, is published only once. History and live
                // events run on different threads, so the set is locked.
                lock (_publishedTradeIds) { if (!_publishedTradeIds.Add(quikTradeId)) return; }
                var secCode = trade.SecCode ?? string.Empty;
                var classCode = trade.ClassCode ?? string.Empty;
                var value = (decimal)trade.Value;
                var qty = (decimal)trade.Quantity;
                var flags = (long)trade.Flags;
                var brokerCommission = (decimal)trade.BrokerComission;
                // Value over quantity is not the price for lots above one, futures or bonds, so the
                // reported price is taken.
                var price = (decimal)trade.Price;
                var comm = MoexCommissionCalculator.Calculate(classCode, secCode, value, qty, flags, brokerCommission);
                // The client code is preferred, with the trading account as fallback. A futures
                // account is then mapped to its client code, as for positions.
                var reportedAccount = string.IsNullOrEmpty(trade.ClientCode) ? (trade.Account ?? string.Empty) : trade.ClientCode;
                var accountId = _futAccountToClient.TryGetValue(reportedAccount, out var clientCode)
                    && !string.IsNullOrEmpty(clientCode) ? clientCode : reportedAccount;
                PublishTrade(new BrokerTrade
                {
                    TradeId = quikTradeId,
                    OrderId = trade.OrderNum.ToString(),
                    Ticker = secCode,
                    Market = classCode,
                    AccountId = accountId,
                    Direction = trade.Flags.HasFlag(OrderTradeFlags.IsSell)
                        ? TradeDirection.Sell : TradeDirection.Buy,
                    Price = price,
                    Quantity = qty,
                    Value = value,
                    Commission = comm,
                    IsMaker = MoexCommissionCalculator.IsMaker(flags),
                    // QUIK reports exchange (Moscow, UTC+3) time.
                    Time = new DateTimeOffset((DateTime)trade.QuikDateTime, TimeSpan.FromHours(3)).UtcDateTime,
                    ConnectorId = Config.Id,
                    ConnectorName = Config.DisplayName,
                });
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that one bad trade does not stop the history
                // replay or the event stream.
                Logger.LogError(ex, "[{Name}] Ошибка обработки сделки", Config.DisplayName);
            }
        }
    }
}

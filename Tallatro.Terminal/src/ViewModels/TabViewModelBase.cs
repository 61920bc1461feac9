using System.Collections.Concurrent;
using ObservableObject = Tallatro.WpfUI.Infrastructure.ObservableObject;
using IHasPageTitle = Tallatro.WpfUI.Infrastructure.IHasPageTitle;
using Tallatro.Client.Api;
using Tallatro.Connectors.Abstractions;

namespace Tallatro.Terminal.ViewModels;

/// <summary>
/// Базовый класс для ViewModel-ей вкладок торгового терминала.
/// Хранит ссылку на <see cref="IConnectorManager"/>
/// и реагирует на изменение глобального фильтра. Накапливает справочник «тикер → краткое
/// название инструмента» из <see cref="ISecuritiesApi"/> — вкладки используют
/// его, чтобы показывать <c>ShortName</c> инструмента.
/// </summary>
public abstract class TabViewModelBase : ObservableObject, IHasPageTitle
{
    protected readonly IConnectorManager Manager;
    protected readonly GlobalFilterViewModel GlobalFilter;
    private readonly ISecuritiesApi? _securitiesApi;

    protected TabViewModelBase(IConnectorManager manager, GlobalFilterViewModel globalFilter,
        ISecuritiesApi? securitiesApi = null)
    {
        Manager = manager;
        GlobalFilter = globalFilter;
        _securitiesApi = securitiesApi;

        // FilterChanged may arrive off the UI thread, so RefreshView goes through Dispatch.
        // Subclasses rebuild bound collections there. The handler is never removed, so the filter
        // keeps this view model alive.
        GlobalFilter.FilterChanged += (_, _) => Dispatch(RefreshView);
    }

    // ── Справочник: тикер → ShortName ────────────────────────────────────────

    // Read on connector threads while it is filled, so the lookup is concurrent.
    private readonly ConcurrentDictionary<string, string> _shortNames = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Прочитать ShortName из справочника; если записи нет — пустую строку.
    /// Справочник заполняется в <see cref="LoadShortNamesAsync"/>.
    /// </summary>
    protected string ResolveShortName(string ticker)
        => _shortNames.TryGetValue(ticker, out var name) ? name : string.Empty;

    /// <summary>
    /// Загрузка справочника инструментов через <see cref="ISecuritiesApi"/>.
    /// Повторные вызовы перезаписывают существующие записи.
    /// </summary>
    protected async Task LoadShortNamesAsync()
    {
        // Without an API the lookup stays empty, and ResolveShortName returns an empty string for
        // every ticker.
        if (_securitiesApi is null) return;
        try
        {
            var list = await _securitiesApi.GetAllListAsync();
            foreach (var s in list)
            {
                // Entries with no ticker cannot be looked up and are skipped. A missing ShortName
                // is stored as an empty string, the same result as an unknown ticker. Keys compare
                // case-insensitively, so a ticker differing only in case overwrites the earlier
                // entry.
                if (string.IsNullOrEmpty(s.Ticker)) continue;
                _shortNames[s.Ticker] = s.ShortName ?? string.Empty;
            }
        }
        catch { /* справочник опционален: при недоступном API вкладки работают без него */ }
    }
    public abstract string PageTitle { get; }
    protected abstract void RefreshView();

    /// <summary>Выполнить действие в потоке WPF Dispatcher.</summary>
    protected static void Dispatch(Action action)
    {
        // Runs inline when already on the UI thread, otherwise blocks until the dispatcher has run
        // it. With no current Application the action is dropped without running.
        if (System.Windows.Application.Current?.Dispatcher.CheckAccess() == true)
            action();
        else
            System.Windows.Application.Current?.Dispatcher.Invoke(action);
    }
}

/*
 * Drives the main window. It builds the top menu, switches among three tabbed views through the
 * navigation service, shows an online/offline indicator derived from connector statuses, and feeds
 * account ids from received portfolios into the global filter. Tab state is a single index.
 * ActivateTab raises change notifications for every dependent flag and then navigates, and the
 * navigation service's change event re-raises the visibility flags when other pages are shown.
 * Logout signs out and swaps the main window for a modal auth window. It then either restores the
 * session with the newly read login or shuts the application down.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Tallatro.Connectors;
using Tallatro.Connectors.Abstractions;
using Tallatro.Client.Auth;
using Tallatro.Shared.Models;
using Tallatro.WpfUI.Infrastructure;
using Tallatro.WpfUI.Infrastructure.WhatsNew;
using Tallatro.WpfUI.Views.Auth;
using Tallatro.WpfUI.Views.Auth.ViewModels;
using Tallatro.WpfUI.Views.Profile.ViewModels;

namespace Tallatro.Terminal.ViewModels;

public sealed class MainViewModel : TopBarViewModelBase
{
    private readonly IConnectorManager _manager;
    private readonly IAuthService _authService;
    private readonly ITokenStore _tokenStore;
    private readonly AuthViewModel _authVm;
    private readonly INavigationService _nav;
    private readonly IWhatsNewService _whatsNew;
    private readonly TradesViewModel _tradesVm;
    private readonly ResultsViewModel _resultsVm;
    private readonly PortfolioViewModel _portfolioVm;
    /// <summary>
    /// Index of the last chosen tab. It is kept while other pages are shown, so GoToHome can return
    /// to it.
    /// </summary>
    private int _activeTabIndex;

    public GlobalFilterViewModel GlobalFilter { get; }

    private void OnWhatsNew()
    {
        _whatsNew.Show(Application.Current?.MainWindow);
    }

    public bool IsTab0Active => _activeTabIndex == 0;
    public bool IsTab1Active => _activeTabIndex == 1;
    public bool IsTab2Active => _activeTabIndex == 2;
    /// <summary>
    /// Both visibility flags test the same three view model types, so the tab bar and the global
    /// filter always appear together.
    /// </summary>
    public bool IsTabBarVisible => CurrentViewModel is TradesViewModel or ResultsViewModel or PortfolioViewModel;
    public bool IsGlobalFilterVisible => CurrentViewModel is TradesViewModel or PortfolioViewModel or ResultsViewModel;

    public RelayCommand SelectTabCommand { get; }

    /// <summary>
    /// Maps 0 to results, 1 to portfolio and 2 to trades. Any other index navigates to results but
    /// is still stored, which leaves all three IsTabNActive flags false.
    /// </summary>
    private void ActivateTab(int index)
    {
        _activeTabIndex = index;
        OnPropertyChanged(nameof(IsTab0Active));
        OnPropertyChanged(nameof(IsTab1Active));
        OnPropertyChanged(nameof(IsTab2Active));
        OnPropertyChanged(nameof(IsTabBarVisible));
        OnPropertyChanged(nameof(IsGlobalFilterVisible));
        _nav.NavigateTo(index switch
        {
            0 => typeof(ResultsViewModel),
            1 => typeof(PortfolioViewModel),
            2 => typeof(TradesViewModel),
            _ => typeof(ResultsViewModel)
        });
    }

    public MainViewModel(
        INavigationService nav,
        IThemeService themeService,
        IConnectorManager manager,
        ITokenStore tokenStore,
        IAuthService authService,
        AuthViewModel authVm,
        GlobalFilterViewModel globalFilter,
        TradesViewModel tradesVm,
        PortfolioViewModel portfolioVm,
        ResultsViewModel resultsVm,
        IWhatsNewService whatsNew) : base(nav, themeService)
    {
        _nav          = nav;
        _manager      = manager;
        _tokenStore   = tokenStore;
        _authService  = authService;
        _authVm       = authVm;
        GlobalFilter  = globalFilter;
        _tradesVm     = tradesVm;
        _resultsVm    = resultsVm;
        _portfolioVm  = portfolioVm;

        // The parameter is the tab index as a string; for example, "1" activates the portfolio
        // tab. Non-string or non-numeric input is ignored.
        SelectTabCommand = new RelayCommand(obj =>
        {
            if (obj is not string s || !int.TryParse(s, out var tab)) return;
            ActivateTab(tab);
        });

        AddMenuGroup("Файл", MenuEntry.Item("Выход из приложения", OnExitRequested, "ArrowExit20"));
        AddMenuGroup("Окна", MenuEntry.Item("Активы", GoToHome, "ArrowSwap24"));
        AddMenuGroup("Настройки", MenuEntry.Item("Подключения", () => NavigateTo<ConnectionsViewModel>(), "PlugConnected24"),
                                  MenuEntry.Sep("Внешний вид", () => NavigateTo<AppearanceViewModel>(), "PaintBrush24"));
        AddMenuGroup("Справка", MenuEntry.Item("Что нового?", OnWhatsNew, "Info24"));

        _nav.CurrentViewModelChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(IsTabBarVisible));
            OnPropertyChanged(nameof(IsGlobalFilterVisible));
        };

        // The login shown in the top bar is read from the stored access token at startup, and
        // again after a relogin.
        CurrentUserLogin = ParseLoginFromJwt(tokenStore.Current?.AccessToken);

        // The indicator properties are computed on read, so each status change only needs to tell
        // the view to re-query them.
        _manager.StatusChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(ConnectorStatusBrush));
            OnPropertyChanged(nameof(ConnectorStatusText));
        };

        // Subscribing first and then seeding the filter from portfolios already received means
        // account ids that arrive later are added too.
        _manager.PortfolioReceived += OnPortfolioForFilter;
        foreach (var p in _manager.GetLastPortfolios())
            GlobalFilter.AddClientCode(p.AccountId);

        // Starts on the results tab.
        ActivateTab(0);
        _whatsNew = whatsNew;
    }

    private static readonly SolidColorBrush _online  = new(System.Windows.Media.Color.FromRgb(0x30, 0xD9, 0x7A));
    private static readonly SolidColorBrush _offline = new(System.Windows.Media.Color.FromRgb(0xF4, 0x51, 0x51));

    /// <summary>
    /// Adds the account id on the UI thread. With no current Application, the portfolio is ignored.
    /// </summary>
    private void OnPortfolioForFilter(object? sender, BrokerPortfolio portfolio)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null) return;
        if (dispatcher.CheckAccess())
            GlobalFilter.AddClientCode(portfolio.AccountId);
        else
            dispatcher.Invoke(() => GlobalFilter.AddClientCode(portfolio.AccountId));
    }

    /// <summary>
    /// Does nothing while a tab view is already shown; otherwise it returns to the last active tab.
    /// </summary>
    private void GoToHome()
    {
        if (IsTabBarVisible) return;
        ActivateTab(_activeTabIndex);
    }

    /// <summary>
    /// Shows online when at least one connector reports Connected. With no connectors at all, the
    /// indicator shows offline.
    /// </summary>
    public SolidColorBrush ConnectorStatusBrush
        => _manager.Statuses.Any(s => s.State == ConnectionState.Connected) ? _online : _offline;

    public string ConnectorStatusText
        => _manager.Statuses.Any(s => s.State == ConnectionState.Connected) ? "Online" : "Offline";

    protected override void OnProfileClicked() => NavigateTo<ProfileViewModel>();

    /// <summary>
    /// Logout runs on a worker thread while the caller blocks until it finishes, and any exception
    /// is discarded, so the window flow continues even if sign-out fails. The main window stays
    /// hidden while the auth dialog is open. A true dialog result refreshes the login and shows the
    /// main window again; any other result, including closing the dialog, shuts the application
    /// down.
    /// </summary>
    protected override void OnLogoutRequested()
    {
        Task.Run(async () => { try { await _authService.LogoutAsync(); } catch { } }).Wait();
        var parentWindow = Application.Current.MainWindow;
        parentWindow?.Hide();
        // Resets the auth view to its first tab before it is shown.
        _authVm.SelectedTab = 0;
        var authWindow = new AuthWindow
        {
            Title       = "Tallatro Terminal",
            DataContext = _authVm
        };
        if (authWindow.ShowDialog() == true)
        {
            CurrentUserLogin = ParseLoginFromJwt(_tokenStore.Current?.AccessToken);
            parentWindow?.Show();
        }
        else
        {
            Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// Reads the token's payload segment without validating it. The base64url segment is converted
    /// to standard base64 and padded; for example, a 22-character segment gets two padding
    /// characters. A segment whose length leaves remainder 1 cannot be decoded and ends in the
    /// catch. The claim names are tried in order, and the first non-empty string value wins. A
    /// malformed token, a non-string claim or no match all yield an empty string.
    /// </summary>
    private static string ParseLoginFromJwt(string? jwt)
    {
        if (string.IsNullOrEmpty(jwt)) return string.Empty;
        try
        {
            var parts   = jwt.Split('.');
            if (parts.Length != 3) return string.Empty;
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = (payload.Length % 4) switch { 2 => payload + "==", 3 => payload + "=", _ => payload };
            var json    = System.Text.Json.JsonDocument.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload))).RootElement;
            foreach (var key in new[] { "unique_name", "name", "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname" })
                if (json.TryGetProperty(key, out var v) && v.GetString() is { Length: > 0 } s)
                    return s;
        }
        catch { }
        return string.Empty;
    }
}

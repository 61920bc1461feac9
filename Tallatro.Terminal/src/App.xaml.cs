/*
 * Starts the WPF terminal and sets up its services. Main runs Velopack's hook and then the WPF
 * application. OnStartup builds configuration and the DI container, applies the theme, offers an
 * update, restores or refreshes the saved login, and shows the auth window if the token is still
 * invalid. It then creates the main view models, starts connectors and shows MainWindow. Any
 * failure in a required step shows a message box and shuts down. OnExit disposes the container.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Tallatro.Client.Auth;
using Tallatro.Client.Api;
using Tallatro.Client.Http;
using Tallatro.Connectors;
using Tallatro.Connectors.Abstractions;
using Tallatro.WpfUI.Infrastructure;
using Tallatro.WpfUI.Infrastructure.Dialogs;
using Tallatro.WpfUI.Infrastructure.WhatsNew;
using Tallatro.WpfUI.Views.Auth;
using Tallatro.WpfUI.Views.Auth.ViewModels;
using Tallatro.WpfUI.Views.Profile.ViewModels;
using Tallatro.Routing;
using Tallatro.Terminal;
using Tallatro.Terminal.ViewModels;
using Tallatro.Terminal.Views;
using Velopack;

namespace Tallatro.Terminal;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Both are set in OnStartup. If building the container throws, ServiceProvider stays null and
    /// OnExit's type checks skip disposal.
    /// </summary>
    public IServiceProvider ServiceProvider { get; private set; } = null!;
    public IConfiguration    Configuration   { get; private set; } = null!;

    /// <summary>
    /// WPF requires a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack's hook must run before any WPF object exists, because during install or update
        // events it may act and exit the process.
        VelopackApp.Build().Run();
        var app = new App();
        // Loads App.xaml resources before Run starts the dispatcher and raises OnStartup.
        app.InitializeComponent();
        app.Run();
    }

    /// <summary>
    /// Because this is async void, an exception escaping after an await is rethrown on the
    /// dispatcher and reaches the DispatcherUnhandledException handler below.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        // Makes legacy code-page encodings available through Encoding.GetEncoding for the whole
        // process.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Covers exceptions on non-UI threads. These cannot be marked handled, so the message is
        // shown and the process still ends.
        AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
            MessageBox.Show($"{ex.ExceptionObject}", "Критическая ошибка",
                MessageBoxButton.OK, MessageBoxImage.Error);
        DispatcherUnhandledException += (s, ex) =>
        {
            MessageBox.Show($"{ex.Exception}",  "Dispatcher ошибка",
                MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after the message.
            ex.Handled = true;
        };

        base.OnStartup(e);

        try
        {
            // Later sources override earlier ones. Environment variables win over
            // appsettings.Development.json, which wins over appsettings.json, which wins over the
            // bundled defaults.
            Configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddTallatroDefaults("tallatro.defaults.json", assembly: null)
                .AddJsonFile("appsettings.json",             optional: true, reloadOnChange: true)
                .AddJsonFile("appsettings.Development.json", optional: true, reloadOnChange: true)
                .AddEnvironmentVariables()
                .Build();

            var services = new ServiceCollection();
            // ConfigureServices reads Configuration, so it must be assigned first.
            ConfigureServices(services);
            ServiceProvider = services.BuildServiceProvider();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Ошибка инициализации DI:\n\n{ex}",
                "Ошибка запуска", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
            return;
        }

        // Applied before any window opens, so the update prompt and the auth window already use
        // the theme.
        TallatroThemeBootstrapper.Boot(ServiceProvider.GetRequiredService<IThemeService>());

        // Проверка обновлений — до того как пользователь увидит окно авторизации
        var updateUrl = Configuration["AppSettings:HttpHost"];
        // The HttpHost setting doubles as the update feed. An empty value skips the update check
        // entirely.
        if (!string.IsNullOrWhiteSpace(updateUrl))
        {
            try
            {
                // True means ApplyUpdatesAndRestart has been called, so no further windows are
                // created.
                if (await Updater.CheckAndApplyAsync(updateUrl))
                    return; // приложение перезапустится после применения обновления
            }
            catch (Exception)
            {
                // Не блокируем запуск при сбое обновления
            }
        }

        // Загружаем токен из файла до показа любого окна —
        // после этого IsTokenValid() видит реальное состояние.
        IAuthService authService;
        try
        {
            // The store is loaded before IAuthService is resolved and queried, so the service
            // starts from the persisted tokens.
            var tokenStore = ServiceProvider.GetRequiredService<ITokenStore>();
            await tokenStore.LoadAsync();
            authService = ServiceProvider.GetRequiredService<IAuthService>();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Ошибка загрузки токена:\n\n{ex}",
                "Ошибка запуска", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
            return;
        }

        // Если access токен истёк — пробуем обновить через refresh token
        if (!authService.IsTokenValid())
        {
            // Refresh failures are ignored. The next IsTokenValid check decides whether a login is
            // needed.
            try { await authService.TryRefreshAsync(); }
            catch (HttpRequestException) { }
            catch (Exception) { }
        }

        // Проверяем токен
        if (!authService.IsTokenValid())
        {
            try
            {
                var authVM = ServiceProvider.GetRequiredService<AuthViewModel>();
                var win    = new Tallatro.WpfUI.Views.Auth.AuthWindow
                {
                    Title       = "Tallatro Terminal",
                    DataContext = authVM,
                };

                // Blocks until the auth window closes. Both a true dialog result and a valid token
                // are required to continue, so closing the window without logging in ends the app.
                var result = win.ShowDialog();
                if (!authService.IsTokenValid() || result != true)
                {
                    Shutdown();
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка окна авторизации:\n\n{ex}",
                    "Ошибка запуска", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }
        }

        // Активируем глобальный фильтр дат
        ServiceProvider.GetRequiredService<GlobalFilterViewModel>();

        // Создаём основные ViewModels заранее
        ServiceProvider.GetRequiredService<PortfolioViewModel>();
        // Resolving these singletons creates them now, before the main window, and the container
        // keeps the instances.
        ServiceProvider.GetRequiredService<TradesViewModel>();
        ServiceProvider.GetRequiredService<ResultsViewModel>();

        // Регистрируем коннекторы и подключаем отмеченные как autoConnect
        try
        {
            // Saved configs are copied into the abstraction type. The user's stored per-connector
            // state takes precedence: a config with AutoConnect true but a stored false for its Id
            // ends up false, and a connector with no stored entry keeps its config value.
            var loader   = ServiceProvider.GetRequiredService<ConnectorConfigService>();
            var manager  = ServiceProvider.GetRequiredService<IConnectorManager>();
            var prefs    = ServiceProvider.GetRequiredService<IUserPrefs>();
            var loaded   = await loader.LoadAllAsync();
            var states   = prefs.ConnectorStates;
            var configs  = loaded
                .Select(c => new Tallatro.Connectors.Abstractions.ConnectorConfig
                {
                    Id             = c.Id,
                    DisplayName    = c.DisplayName,
                    Type           = c.Type,
                    Host           = c.Host,
                    Port           = c.Port,
                    ApiKey         = c.ApiKey,
                    ApiSecret      = c.ApiSecret,
                    Password       = c.Password,
                    Extra          = c.Extra,
                    AutoConnect    = states.TryGetValue(c.Id, out var ac) ? ac : c.AutoConnect,
                })
                .ToList();
            // Any failure while loading or initializing connectors is swallowed, and the main
            // window still opens.
            await manager.InitializeAsync(configs);
        }
        catch { /* Не блокируем запуск из-за ошибки подключения */ }

        try
        {
            // Создаём и показываем главное окно
            var win = ServiceProvider.GetRequiredService<MainWindow>();

            // Assigned before Show so the window is registered as the application's main window.
            Current.MainWindow = win;
            win.DataContext    = ServiceProvider.GetRequiredService<MainViewModel>();
            win.Show();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Ошибка открытия главного окна:\n\n{ex}",
                "Ошибка запуска", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }

    /// <summary>
    /// Async disposal lets singletons that implement only IAsyncDisposable release their resources.
    /// The synchronous path is the fallback.
    /// </summary>
    protected override async void OnExit(ExitEventArgs e)
    {
        // IAsyncDisposable — полный async cleanup DI контейнера
        if (ServiceProvider is IAsyncDisposable asyncDisposable)
            await asyncDisposable.DisposeAsync();
        else if (ServiceProvider is IDisposable syncDisposable)
            syncDisposable.Dispose();

        // Runs after the awaited disposal completes.
        base.OnExit(e);
    }

    // ── Сервисы приложения ───────────────────────────────────────────────────

    private void ConfigureServices(IServiceCollection services)
    {
        // Конфигурация
        services.AddSingleton(Configuration);

        // Data Protection — ключи в каталоге данных приложения
        var keysPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Tallatro", "keys");
        // The key directory under the roaming application data folder must exist before Data
        // Protection persists keys there. The fixed application name keeps protected data readable
        // across install paths.
        Directory.CreateDirectory(keysPath);
        services.AddDataProtection()
            .PersistKeysToFileSystem(new DirectoryInfo(keysPath))
            .SetApplicationName("Tallatro");

        // The resolution order does not depend on registration order. AuthViewModel,
        // AppearanceViewModel and ProfileViewModel are transient, so each resolution creates a new
        // instance. The other view models and MainWindow are singletons shared across the app. The
        // auth API client is the only one registered with authRequired false. NavigationService
        // resolves view models through the container, so any target type must be registered here.
        services
            // Темы UI
            .AddTallatroThemes()

            // API-клиент + маршруты из конфига
            .AddTallatroApiCore()
            .AddApiRoutesFromConfig(Configuration)

            // Auth
            .AddSingleton<ITokenStore, FileTokenStore>()
            .AddSingleton<IAuthService, AuthService>()
            .Configure<AuthAccessOptions>(o => { o.RequiredRoles = Array.Empty<string>(); })
            .AddTransient<AuthViewModel>()

            // API клиенты
            .AddApiClient<IAuthApi>(ApiRoute.Auth, authRequired: false)
            .AddApiClient<IUsersApi>(ApiRoute.Users)
            .AddApiClient<ITradingAdaptersApi>(ApiRoute.TradingAdapters)
            .AddApiClient<IConnectorCredentialsApi>(ApiRoute.ConnectorCredentials)
            .AddApiClient<ISecuritiesApi>(ApiRoute.Securities)

            // Биржевые коннекторы
            .AddTallatroConnectors()

            // WPF-UI сервисы
            .AddSingleton<IAlertService, AlertService>()
            .AddSingleton<IConfirmService, ConfirmService>()
            .AddSingleton<IUserPrefs, UserPrefs>()
            .AddSingleton<INavigationService>(sp =>
                new NavigationService(vmType =>
                    sp.GetRequiredService(vmType)))
            .AddSingleton<IWhatsNewService>(_ => new WhatsNewService(new WhatsNewOptions
            {
                SourceAssembly = typeof(App).Assembly,
                ResourceMarker = ".Changelog.",
                AppTitle       = "Tallatro Terminal",
            }))

            // Глобальный фильтр дат — singleton, шарится между окнами
            .AddSingleton<GlobalFilterViewModel>()

            // ViewModels
            .AddSingleton<MainViewModel>()
            .AddSingleton<TradesViewModel>()
            .AddSingleton<ResultsViewModel>()
            .AddSingleton<PortfolioViewModel>()
            .AddSingleton<ConnectionsViewModel>()
            .AddTransient<AppearanceViewModel>()
            .AddTransient<ProfileViewModel>()

            // Views
            .AddSingleton<MainWindow>();
    }
}

// ── Updater ───────────────────────────────────────────────────────────────────

/// <summary>
/// Проверяет обновления через Velopack и применяет их с показом прогресса.
/// </summary>
public static class Updater
{
    /// <param name="updateUrl">Базовый URL файлов обновлений, например https://updates.example/app</param>
    /// <returns><c>true</c> если обновление применено и приложение будет перезапущено</returns>
    public static async Task<bool> CheckAndApplyAsync(string updateUrl)
    {
        // The manager reads release feeds from the given URL.
        var mgr = new UpdateManager(updateUrl);

        // Приложение запущено не через Velopack-инсталлятор — обновлять нечего
        if (!mgr.IsInstalled)
            return false;

        UpdateInfo? update;
        try
        {
            // Network or feed errors count as "no update" instead of blocking start-up.
            update = await mgr.CheckForUpdatesAsync();
        }
        catch
        {
            return false;
        }

        // Null means the feed has no newer release.
        if (update is null)
            return false;

        var newVersion = update.TargetFullRelease.Version;
        var answer = MessageBox.Show(
            $"Доступна новая версия Tallatro Terminal.\n" +
            $"Текущая: {mgr.CurrentVersion}\nНовая:    {newVersion}\n\nОбновить сейчас?",
            "Обновление", MessageBoxButton.YesNo, MessageBoxImage.Information);

        // Declining, or closing the prompt, continues a normal start-up.
        if (answer != MessageBoxResult.Yes)
            return false;

        // Shown non-modally so the awaited download can report progress into it.
        var win = new UpdateWindow();
        win.SetVersion(newVersion.ToString());
        win.Show();

        // Progress callbacks update the window. If the download throws, the window is closed and
        // the exception reaches the caller's catch, and start-up continues.
        try { await mgr.DownloadUpdatesAsync(update, p => win.SetProgress(p)); }
        catch { win.Close(); throw; }
        // Velopack applies the update and restarts, ending the current process. The true result is
        // seen only if this call returns.
        mgr.ApplyUpdatesAndRestart(update);

        return true;
    }
}

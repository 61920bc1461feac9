using System.Collections.ObjectModel;
using System.Windows;

namespace Tallatro.WpfUI.Infrastructure;

/// <summary>
/// Base for the shell view model: the top bar's menu groups, the current page from navigation,
/// the signed-in login and the profile, logout and theme commands.
/// </summary>
public abstract class TopBarViewModelBase : ObservableObject
{
    private readonly INavigationService _nav;
    private string _currentUserLogin = string.Empty;

    protected TopBarViewModelBase(INavigationService nav, IThemeService themeService)
    {
        _nav = nav;
        ProfileCommand = new RelayCommand(OnProfileClicked);
        LogoutCommand = new RelayCommand(OnLogoutRequested);
        ToggleThemeCommand = new RelayCommand(themeService.ToggleBase);
        nav.CurrentViewModelChanged += (_, _) => OnPropertyChanged(nameof(CurrentViewModel));
    }

    /// <summary>Top menu: one group per header, in the order added.</summary>
    public ObservableCollection<MenuGroup> MenuGroups { get; } = new();

    public object? CurrentViewModel => _nav.CurrentViewModel;

    public string CurrentUserLogin
    {
        get => _currentUserLogin;
        protected set { _currentUserLogin = value; OnPropertyChanged(); }
    }

    public RelayCommand ProfileCommand { get; }
    public RelayCommand LogoutCommand { get; }
    public RelayCommand ToggleThemeCommand { get; }

    protected void AddMenuGroup(string header, params MenuEntry[] items) => MenuGroups.Add(new MenuGroup(header, items));

    protected void NavigateTo<TViewModel>() where TViewModel : class => _nav.NavigateTo<TViewModel>();

    protected virtual void OnExitRequested() => Application.Current.Shutdown();

    protected abstract void OnProfileClicked();

    protected abstract void OnLogoutRequested();
}

public sealed record MenuGroup(string Header, IReadOnlyList<MenuEntry> Items);

/// <summary>
/// Menu item: header, command and a Fluent icon name; <see cref="SeparatorBefore"/> marks an item
/// drawn after a separator line.
/// </summary>
public sealed record MenuEntry(string Header, RelayCommand Command, string Icon, bool SeparatorBefore)
{
    public static MenuEntry Item(string header, Action action, string icon) => new(header, new RelayCommand(action), icon, false);

    public static MenuEntry Sep(string header, Action action, string icon) => new(header, new RelayCommand(action), icon, true);
}

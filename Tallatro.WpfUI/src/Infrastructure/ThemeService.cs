using System.Windows;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;

namespace Tallatro.WpfUI.Infrastructure;

/// <summary>
/// Swaps the Dark or Light dictionary in the application resources and sets Stx.AccentBrush on top
/// of it, so DynamicResource references follow each change.
/// </summary>
public sealed class ThemeService(IUserPrefs prefs) : IThemeService
{
    private ResourceDictionary? _applied;

    public TallatroTheme Current { get; private set; } = new(ThemeAccent.Amber, ThemeBase.Dark);

    public event EventHandler<TallatroTheme>? ThemeChanged;

    public void Apply(TallatroTheme theme)
    {
        var resources = Application.Current.Resources;
        var dictionary = new ResourceDictionary
        {
            Source = new Uri($"pack://application:,,,/Tallatro.WpfUI;component/src/Themes/{theme.Base}.xaml")
        };
        if (_applied is not null)
            resources.MergedDictionaries.Remove(_applied);
        resources.MergedDictionaries.Add(dictionary);
        _applied = dictionary;

        var accent = new SolidColorBrush(AccentColor(theme.Accent));
        accent.Freeze();
        resources["Stx.AccentBrush"] = accent;

        Current = theme;
        ThemeChanged?.Invoke(this, theme);
    }

    public void ApplyAndSave(TallatroTheme theme)
    {
        Apply(theme);
        prefs.Theme = theme;
        prefs.Save();
    }

    public void ToggleBase()
        => ApplyAndSave(Current with { Base = Current.Base == ThemeBase.Dark ? ThemeBase.Light : ThemeBase.Dark });

    public TallatroTheme Load()
    {
        var theme = prefs.Theme ?? Current;
        Apply(theme);
        return theme;
    }

    private static Color AccentColor(ThemeAccent accent) => accent switch
    {
        ThemeAccent.Ocean => Color.FromRgb(0x22, 0xD3, 0xEE),
        ThemeAccent.Violet => Color.FromRgb(0xA7, 0x8B, 0xFA),
        ThemeAccent.Rose => Color.FromRgb(0xFB, 0x71, 0x85),
        _ => Color.FromRgb(0xFF, 0xBC, 0x3A),
    };
}

public static class ThemeServiceCollectionExtensions
{
    public static IServiceCollection AddTallatroThemes(this IServiceCollection services)
        => services.AddSingleton<IThemeService, ThemeService>();
}

public static class TallatroThemeBootstrapper
{
    /// <summary>Applies the saved theme (or the default) before the first window opens.</summary>
    public static void Boot(IThemeService themeService) => themeService.Load();
}

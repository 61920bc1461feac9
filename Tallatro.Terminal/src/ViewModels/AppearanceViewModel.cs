/*
 * Binds the appearance page to the theme service. The accent and base selections start from the
 * current theme, and each user change is applied and saved through the service. Theme changes
 * raised by the service flow back into the properties. ToggleBaseCommand acts on the service
 * directly, so the page sees its result only through ThemeChanged.
 */
using System.Collections.Generic;
using Tallatro.WpfUI.Infrastructure;

namespace Tallatro.Terminal.ViewModels;

public sealed class AppearanceViewModel : ObservableObject, IHasPageTitle
{
    public string PageTitle => "Внешний вид";
    private readonly IThemeService _themeService;
    private ThemeAccent _selectedAccent;
    private ThemeBase _selectedBase;

    public AppearanceViewModel(IThemeService themeService)
    {
        _themeService = themeService;
        _selectedAccent = _themeService.Current.Accent;
        _selectedBase = _themeService.Current.Base;

        ToggleBaseCommand = new RelayCommand(() => themeService.ToggleBase());
        SelectAccentCommand = new RelayCommand(obj =>
        {
            if (obj is ThemeAccent accent)
                SelectedAccent = accent;
        });

        // The handler writes the fields rather than the setters, so a change coming from the
        // service does not start another ApplyAndSave.
        themeService.ThemeChanged += (_, theme) =>
        {
            _selectedAccent = theme.Accent;
            _selectedBase = theme.Base;
            OnPropertyChanged(nameof(SelectedAccent));
            OnPropertyChanged(nameof(SelectedBase));
            OnPropertyChanged(nameof(IsDark));
        };
    }

    public ThemeAccent SelectedAccent
    {
        get => _selectedAccent;
        set
        {
            // An equal value returns early with no notification and no save; choosing Ocean while
            // Ocean is selected does nothing.
            if (_selectedAccent == value) return;
            _selectedAccent = value;
            OnPropertyChanged();
            ApplyCurrent();
        }
    }

    public ThemeBase SelectedBase
    {
        get => _selectedBase;
        set
        {
            if (_selectedBase == value) return;
            _selectedBase = value;
            OnPropertyChanged();
            // IsDark derives from the base, so it is notified alongside it.
            OnPropertyChanged(nameof(IsDark));
            ApplyCurrent();
        }
    }

    public bool IsDark
    {
        get => _selectedBase == ThemeBase.Dark;
        // Clearing the flag selects the Light base.
        set => SelectedBase = value ? ThemeBase.Dark : ThemeBase.Light;
    }

    public RelayCommand ToggleBaseCommand { get; }
    public RelayCommand SelectAccentCommand { get; }

    /// <summary>
    /// Classic and Amber share one hex swatch, so only Accent and Label tell them apart.
    /// </summary>
    public IReadOnlyList<ThemeAccentOption> Accents { get; } =
    [
        new(ThemeAccent.Classic, "Classic",   "#FFBC3A"),
        new(ThemeAccent.Amber,   "Янтарный",  "#FFBC3A"),
        new(ThemeAccent.Ocean,   "Океан",     "#22D3EE"),
        new(ThemeAccent.Violet,  "Фиолетовый","#A78BFA"),
        new(ThemeAccent.Rose,    "Роза",      "#FB7185"),
    ];

    /// <summary>
    /// The accent and base are always sent together, so changing only the accent also saves the
    /// current base.
    /// </summary>
    private void ApplyCurrent() =>
        _themeService.ApplyAndSave(new TallatroTheme(_selectedAccent, _selectedBase));
}

public sealed record ThemeAccentOption(ThemeAccent Accent, string Label, string HexColor);

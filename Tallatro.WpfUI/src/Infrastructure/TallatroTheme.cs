namespace Tallatro.WpfUI.Infrastructure;

/// <summary>The theme choice: accent colour and base palette.</summary>
public sealed record TallatroTheme(ThemeAccent Accent, ThemeBase Base);

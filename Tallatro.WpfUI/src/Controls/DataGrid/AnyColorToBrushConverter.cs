using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Tallatro.WpfUI.Controls.DataGrid;

/// <summary>
/// Конвертер цвета → Brush. Принимает: SolidColorBrush (проходит как есть),
/// Color (оборачивает в SolidColorBrush), строку-ключ ресурса (например
/// «Stx.SellBrush») или string цвета (например «#FF0000» / имя CSS).
///
/// Используется в TallatroPnLColumn как fallback когда DataItem хранит
/// готовый цвет вместо отдельного значения. Для PnL — основной путь
/// служит PnLValueColorConverter, который красит по знаку без зависимости
/// от ViewModel.
/// </summary>
internal sealed class AnyColorToBrushConverter : IValueConverter
{
    public static readonly AnyColorToBrushConverter Instance = new();

    private static readonly bool _trace = false;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (_trace) Debug.WriteLine($"[ColorConv] value={value?.GetType().Name ?? "null"} '{value}'");

        // Null and UnsetValue (an unresolved binding) both fall back to the primary text brush, so
        // a cell with no colour stays readable.
        if (value is null || value == DependencyProperty.UnsetValue)
            return DirectionTextToBrushConverter.GetBrushOrFallback("Stx.Text.PrimaryBrush");

        switch (value)
        {
            case Brush brush:
                // Any Brush is returned unchanged, gradients included, and the shared instance is
                // not copied.
                return brush; 

            case Color color:
                // A fully transparent colour, such as default(Color), would hide the text, so it
                // is treated the same as no colour.
                if (color.A == 0)
                    return DirectionTextToBrushConverter.GetBrushOrFallback("Stx.Text.PrimaryBrush");
                return new SolidColorBrush(color);

            // Empty or whitespace strings skip parsing and fall through to the default branch.
            case string s when !string.IsNullOrWhiteSpace(s):
                return ResolveStringToBrush(s);

            default:
                if (_trace) Debug.WriteLine($"[ColorConv] FALLBACK: value wasn't any color type");
                return DirectionTextToBrushConverter.GetBrushOrFallback("Stx.Text.PrimaryBrush");
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;

    /// <summary>
    /// Резолвит строку в Brush. Поддерживает: имена ресурсов Stx.* (делегирует
    /// в DirectionTextToBrushConverter), хекс-ключи «#RRGGBB» / «#AARRGGBB»,
    /// имена CSS-цветов (например «Red», «DarkOrange»).
    /// </summary>
    private static Brush ResolveStringToBrush(string s)
    {
        // Шорткаты для семантических цветов.
        var resourceKey = s.Trim() switch
        {
            "Buy" or "buy" => "Stx.BuyBrush",
            "Sell" or "sell" => "Stx.SellBrush",
            "Neutral" or "neutral" => "Stx.Text.SecondaryBrush",
            "Accent" or "accent" => "Stx.AccentBrush",
            _ => null,
        };
        // The shortcuts match only the exact lower-case or capitalised forms after trimming, so
        // "BUY" does not map to the Buy brush here.
        if (resourceKey is not null)
            return DirectionTextToBrushConverter.GetBrushOrFallback(resourceKey);

        // Полные имена ресурсов Stx.*.
        if (s.StartsWith("Stx."))
        {
            // A Stx.* name that is missing or not a Brush is not rejected here. It continues to
            // colour parsing and, failing that, ends on the primary text brush.
            if (Application.Current?.TryFindResource(s) is Brush resBrush)
                return resBrush;
        }

        // XAML-парсинг: "#FF0000", "Red", "DarkOrange" и т.д.
        if (s.StartsWith("#"))
        {
            // A malformed hex string throws here, and the catch lets it drop through to the
            // general parse below.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(s)); }
            catch { /* fallback ниже */ }
        }

        try
        {
            // This also covers named colours such as "Red". The catch keeps the converter from
            // throwing during binding.
            if (ColorConverter.ConvertFromString(s) is Color c)
                return new SolidColorBrush(c);
        }
        catch { /* fallback ниже */ }

        return DirectionTextToBrushConverter.GetBrushOrFallback("Stx.Text.PrimaryBrush");
    }
}

using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Tallatro.WpfUI.Controls.DataGrid;

/// <summary>
/// Direction text → theme brush: buy/long words give Stx.BuyBrush, sell/short words Stx.SellBrush,
/// anything else Stx.Text.SecondaryBrush.
/// </summary>
public sealed class DirectionTextToBrushConverter : IValueConverter
{
    public static readonly DirectionTextToBrushConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => GetBrushOrFallback((value as string)?.Trim().ToLowerInvariant() switch
        {
            "покупка" or "buy" or "long" => "Stx.BuyBrush",
            "продажа" or "sell" or "short" => "Stx.SellBrush",
            _ => "Stx.Text.SecondaryBrush",
        });

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Binding.DoNothing;

    /// <summary>The brush under the key in the application resources, or gray when there is none.</summary>
    public static Brush GetBrushOrFallback(string key)
        => Application.Current?.TryFindResource(key) as Brush ?? Brushes.Gray;
}

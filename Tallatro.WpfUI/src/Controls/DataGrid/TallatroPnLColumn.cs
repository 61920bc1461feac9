/*
 * Builds the PnL cell as a right-aligned Consolas TextBlock. Its text comes from TextBinding. Its
 * foreground comes from the first source that is set: a ready-made color through
 * AnyColorToBrushConverter, then the sign of a bound number through PnLValueColorConverter, then
 * the secondary text brush. Both converters work one way only, and ConvertBack returns
 * Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using WpfControls = System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Tallatro.WpfUI.Controls.DataGrid;

/// <summary>
/// Колонка для PnL и абсолютных значений покупки/продажи. Цвет зависит
/// от знака и НЕ приглушается (важная информация на первый взгляд).
/// </summary>
public sealed class TallatroPnLColumn : TallatroColumnBase
{
    /// <summary>
    /// Drives only the color, never the text, and is read only when ColorBinding is null.
    /// </summary>
    public BindingBase? ValueBinding { get; set; }
    /// <summary>
    /// Опция для прибыли в цвете Color PnL/Алерты
    /// </summary>
    public BindingBase? ColorBinding { get; set; }
    public FontWeight FontWeight { get; set; } = FontWeights.SemiBold;

    protected override FrameworkElement GenerateElement(WpfControls.DataGridCell cell, object dataItem)
    {
        EnsureSortMemberFromBinding();

        var tb = new TextBlock
        {
            FontFamily = new FontFamily("Consolas"),
            FontSize = 12,
            FontWeight = FontWeight,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 10, 0),
        };

        // Значение — строка из StringFormat.
        if (TextBinding is not null)
            BindingOperations.SetBinding(tb, TextBlock.TextProperty, TextBinding);

        // Цвет — приоритет ColorBinding (готовый цвет из ViewModel), затем
        // ValueBinding с PnLValueColorConverter (красим по знаку), затем fallback.
        if (ColorBinding is not null)
        {
            // The bound value may be a Brush, a Color or a string, and the converter turns each
            // into a brush.
            var colorBrushBinding = TallatroDirectionColumn.CloneBindingWithConverter(
                ColorBinding, Tallatro.WpfUI.Controls.DataGrid.AnyColorToBrushConverter.Instance);
            BindingOperations.SetBinding(tb, TextBlock.ForegroundProperty, colorBrushBinding);
        }
        else if (ValueBinding is not null)
        {
            var colorBinding = TallatroDirectionColumn.CloneBindingWithConverter(
                ValueBinding, PnLValueColorConverter.Instance);
            BindingOperations.SetBinding(tb, TextBlock.ForegroundProperty, colorBinding);
        }
        else
        {
            // A resource reference rather than a fixed brush, so the cell follows a theme
            // dictionary swap.
            tb.SetResourceReference(TextBlock.ForegroundProperty, "Stx.Text.SecondaryBrush");
        }

        return tb;
    }

    /// <summary>
    /// Editing shows the same read-only TextBlock, so the cell cannot be edited.
    /// </summary>
    protected override FrameworkElement GenerateEditingElement(WpfControls.DataGridCell cell, object dataItem)
        => GenerateElement(cell, dataItem);
}

/// <summary>
/// Знак числа → цвет: положительные зелёные, отрицательные красные,
/// ноль — нейтральный. Принимает decimal/double/int.
/// </summary>
internal sealed class PnLValueColorConverter : IValueConverter
{
    public static readonly PnLValueColorConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var d = AsDouble(value);
        // For example, -12.5 gives Stx.SellBrush and 0.01 gives Stx.BuyBrush. Zero, null and
        // unrecognised values give the neutral secondary brush.
        var key = d > 0 ? "Stx.BuyBrush"
                : d < 0 ? "Stx.SellBrush"
                : "Stx.Text.SecondaryBrush";
        return DirectionTextToBrushConverter.GetBrushOrFallback(key);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Binding.DoNothing;

    /// <summary>
    /// Null and values that are not IConvertible become 0, so they are colored as neutral. Other
    /// IConvertible values are read with the invariant culture, so "3.5" becomes 3.5.
    /// </summary>
    private static double AsDouble(object? v) => v switch
    {
        decimal dec => (double)dec,
        double dbl => dbl,
        float flt => flt,
        long lng => lng,
        int i => i,
        IConvertible c => c.ToDouble(CultureInfo.InvariantCulture),
        _ => 0,
    };
}

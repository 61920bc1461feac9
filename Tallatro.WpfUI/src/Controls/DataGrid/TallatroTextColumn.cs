using System.Windows;
using System.Windows.Controls;
using WpfControls = System.Windows.Controls;
using System.Windows.Data;

namespace Tallatro.WpfUI.Controls.DataGrid;

/// <summary>
/// Базовая текстовая колонка. Подходит для символа, рынка, произвольных строк.
/// </summary>
public sealed class TallatroTextColumn : TallatroColumnBase
{
    /// <summary>
    /// Тип Variant определяет визуальный стиль ячейки (монохром, приглушённый и т.д.)
    /// через применение одного из StxCell* стилей.
    /// </summary>
    public ColumnTextVariant Variant { get; set; } = ColumnTextVariant.Text;

    /// <summary>
    /// Ключ ресурса ForegroundBrush — если задан, переопределяет цвет из Style.
    /// </summary>
    public string? ForegroundResourceKey { get; set; }

    protected override FrameworkElement GenerateElement(WpfControls.DataGridCell cell, object dataItem)
    {
        EnsureSortMemberFromBinding();

        var tb = new TextBlock();

        // Применяем стандартный стиль по варианту из существующего словаря Tallatro.
        var styleKey = Variant switch
        {
            ColumnTextVariant.Market => "StxCellMarket",
            ColumnTextVariant.Muted => "StxCellMuted",
            ColumnTextVariant.Number => "StxCellNumber",
            _ => "StxCellText",
        };
        // The style applies first. ForegroundResourceKey is then set as a local value, which
        // outranks the style's Foreground.
        tb.SetResourceReference(FrameworkElement.StyleProperty, styleKey);

        // An empty key is ignored, so the style's own foreground stays in effect.
        if (!string.IsNullOrEmpty(ForegroundResourceKey))
            tb.SetResourceReference(TextBlock.ForegroundProperty, ForegroundResourceKey);

        if (TextBinding is not null)
            BindingOperations.SetBinding(tb, TextBlock.TextProperty, TextBinding);

        return tb;
    }

    protected override FrameworkElement GenerateEditingElement(WpfControls.DataGridCell cell, object dataItem)
        => GenerateElement(cell, dataItem);
}

/// <summary>Тип визуала текстовой колонки.</summary>
public enum ColumnTextVariant
{
    /// <summary>
    /// Text is the default, and any value not listed in the switch also falls back to StxCellText.
    /// </summary>
    Text,
    Market,
    Muted,
    Number,
}

using System.Windows;
using System.Windows.Controls;
using WpfControls = System.Windows.Controls;
using System.Windows.Data;

namespace Tallatro.WpfUI.Controls.DataGrid;

/// <summary>
/// Колонка для количеств и числовых значений (размер позиции, агрегатные счётчики).
/// Правое выравнивание, моноширинный шрифт, опциональное приглушение.
/// </summary>
public sealed class TallatroNumberColumn : TallatroColumnBase
{
    /// <summary>если true — выводим «secondary» (тусклый) цвет.</summary>
    public bool Muted { get; set; }

    /// <summary>жирность; по умолчанию Normal.</summary>
    public FontWeight FontWeight { get; set; } = FontWeights.Normal;

    protected override FrameworkElement GenerateElement(WpfControls.DataGridCell cell, object dataItem)
    {
        // This is called on every cell generation, so the sort member comes from the text binding
        // even when SortMemberPath was left unset.
        EnsureSortMemberFromBinding();

        var tb = new TextBlock { FontWeight = FontWeight };
        // This is a resource reference, so the style follows theme dictionary swaps instead of
        // being resolved once.
        tb.SetResourceReference(FrameworkElement.StyleProperty, "StxCellNumber");

        // При Muted переопределяем Foreground после того как Style применился.
        // Иначе StxCellNumber выставит Foreground=TextPrimaryBrush и Muted будет игнорирован.
        if (Muted)
            tb.SetResourceReference(TextBlock.ForegroundProperty, "Stx.Text.SecondaryBrush");

        // Without TextBinding the cell shows an empty styled TextBlock.
        if (TextBinding is not null)
            BindingOperations.SetBinding(tb, TextBlock.TextProperty, TextBinding);

        return tb;
    }

    /// <summary>
    /// Editing reuses the display element, so these cells never switch to an edit control.
    /// </summary>
    protected override FrameworkElement GenerateEditingElement(WpfControls.DataGridCell cell, object dataItem)
        => GenerateElement(cell, dataItem);
}

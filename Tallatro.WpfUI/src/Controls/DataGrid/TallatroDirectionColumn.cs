using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WpfControls = System.Windows.Controls;

namespace Tallatro.WpfUI.Controls.DataGrid;

/// <summary>Direction column: the text («Покупка», «Short» …) coloured by the direction it names.</summary>
public sealed class TallatroDirectionColumn : TallatroColumnBase
{
    protected override FrameworkElement GenerateElement(WpfControls.DataGridCell cell, object dataItem)
    {
        EnsureSortMemberFromBinding();

        var tb = new TextBlock { FontWeight = FontWeights.SemiBold };
        tb.SetResourceReference(FrameworkElement.StyleProperty, "StxCellText");
        if (TextBinding is not null)
        {
            BindingOperations.SetBinding(tb, TextBlock.TextProperty, TextBinding);
            BindingOperations.SetBinding(tb, TextBlock.ForegroundProperty,
                CloneBindingWithConverter(TextBinding, DirectionTextToBrushConverter.Instance));
        }
        return tb;
    }

    protected override FrameworkElement GenerateEditingElement(WpfControls.DataGridCell cell, object dataItem)
        => GenerateElement(cell, dataItem);

    /// <summary>
    /// A one-way copy of a plain Binding (path and source) with the given converter in place of its own.
    /// </summary>
    public static BindingBase CloneBindingWithConverter(BindingBase binding, IValueConverter converter)
    {
        var source = (Binding)binding;
        var clone = new Binding { Path = source.Path, Mode = BindingMode.OneWay, Converter = converter };
        if (source.Source is not null) clone.Source = source.Source;
        else if (source.RelativeSource is not null) clone.RelativeSource = source.RelativeSource;
        else if (source.ElementName is not null) clone.ElementName = source.ElementName;
        return clone;
    }
}

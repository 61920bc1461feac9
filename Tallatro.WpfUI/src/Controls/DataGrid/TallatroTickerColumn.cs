using System.Windows;
using System.Windows.Controls;
using WpfControls = System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Tallatro.WpfUI.Controls.DataGrid;

/// <summary>
/// Колонка "Тикер" с двухстрочной раскладкой: символ + опциональная подпись.
///
/// Используется там, где DataItem имеет два связанных поля: основное
/// (Symbol) и информационное (Quantity/Asset).
/// </summary>
public sealed class TallatroTickerColumn : TallatroColumnBase
{
    /// <summary>
    /// Биндинг subtitle (например «BTC» или имеет форму «0.45 BTC»).
    /// Если null — колонка выводит только одну строку (основное значение).
    /// </summary>
    public BindingBase? SubtitleBinding { get; set; }

    /// <summary>
    /// Опциональный биндинг (bool) который должен быть true чтобы показать subtitle.
    /// Когда параметр null — subtitle показывается всегда.
    /// </summary>
    public BindingBase? HasSubtitleBinding { get; set; }

    protected override FrameworkElement GenerateElement(WpfControls.DataGridCell cell, object dataItem)
    {
        EnsureSortMemberFromBinding();

        var stack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(10, 4, 10, 4),
        };

        // Основное значение — символ.
        var primary = new TextBlock
        {
            FontFamily = new FontFamily("Consolas"),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // The symbol is always in the accent brush and is not overridden by the row's data.
        primary.SetResourceReference(TextBlock.ForegroundProperty, "Stx.AccentBrush");
        if (TextBinding is not null)
            BindingOperations.SetBinding(primary, TextBlock.TextProperty, TextBinding);
        stack.Children.Add(primary);

        // Опциональный subtitle.
        if (SubtitleBinding is not null)
        {
            var sub = new TextBlock
            {
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 10,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            sub.SetResourceReference(TextBlock.ForegroundProperty, "Stx.Text.SecondaryBrush");
            BindingOperations.SetBinding(sub, TextBlock.TextProperty, SubtitleBinding);

            if (HasSubtitleBinding is not null)
            {
                // Only Path and Source are copied, so HasSubtitleBinding must be a plain Binding
                // or the cast throws. Its own converter, RelativeSource and ElementName are
                // dropped.
                BindingOperations.SetBinding(sub, UIElement.VisibilityProperty, new Binding
                {
                    Path = ((Binding)HasSubtitleBinding).Path,
                    Source = ((Binding)HasSubtitleBinding).Source,
                    Converter = (IValueConverter)Application.Current.FindResource("BooleanToVisibilityConverter"),
                });
            }

            stack.Children.Add(sub);
        }

        return stack;
    }

    protected override FrameworkElement GenerateEditingElement(WpfControls.DataGridCell cell, object dataItem)
        => GenerateElement(cell, dataItem);
}

namespace Tallatro.WpfUI.Controls.DataGrid;

/// <summary>Цветовой вариант бейджа.</summary>
public enum BadgeVariant
{
    /// <summary>
    /// Neutral is the first member, so default(BadgeVariant) means Neutral.
    /// </summary>
    Neutral,
    Accent,
    Buy,
    Sell,
}

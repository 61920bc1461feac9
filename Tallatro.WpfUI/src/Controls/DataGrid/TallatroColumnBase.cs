using System.Windows.Data;
using WpfControls = System.Windows.Controls;

namespace Tallatro.WpfUI.Controls.DataGrid;

/// <summary>Base of the Tallatro grid columns: a cell text binding that also gives the sort member.</summary>
public abstract class TallatroColumnBase : WpfControls.DataGridColumn
{
    /// <summary>Binding of the cell text to the row item.</summary>
    public BindingBase? TextBinding { get; set; }

    /// <summary>Sorts by the text binding's path unless SortMemberPath was set.</summary>
    protected void EnsureSortMemberFromBinding()
    {
        if (string.IsNullOrEmpty(SortMemberPath) && TextBinding is Binding { Path.Path: { Length: > 0 } path })
            SortMemberPath = path;
    }
}

/*
 * A DataGrid that copies its SelectedItems into a SelectedItemsList dependency property on every
 * selection change, so the current multi-selection can be read or bound as a plain IList.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace PhotoLabQc.CleanData;

public class CustomDataGrid : DataGrid
{
    public CustomDataGrid()
    {
        SelectionChanged += CustomDataGrid_SelectionChanged;
    }

    private void CustomDataGrid_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        SelectedItemsList = SelectedItems;
    }

    /// <summary>
    /// The default is null until the first selection change.
    /// </summary>
    public static readonly DependencyProperty SelectedItemsListProperty =
        DependencyProperty.Register(nameof(SelectedItemsList), typeof(IList), typeof(CustomDataGrid),
            new PropertyMetadata(null));

    public IList? SelectedItemsList
    {
        get => (IList)GetValue(SelectedItemsListProperty);
        set => SetValue(SelectedItemsListProperty, value);
    }
}

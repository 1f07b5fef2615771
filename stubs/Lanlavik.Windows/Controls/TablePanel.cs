// Stand-in for the maker's framework class Lanlavik.Windows.Controls.TablePanel (assembly IW.Windows): a panel laying its rows
// out in table columns: each row of TableRows takes a grid row (VerticalMargin apart), its cells the columns of
// TableColumnDefinitions in order, aligned as their column says.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class TablePanel : Grid
    {
        public TablePanel()
        {
            TableColumnDefinitions.CollectionChanged += TableColumnDefinitions_CollectionChanged;
            TableRows.CollectionChanged += (s, e) => LayOutRows();
        }

        /// <summary>The columns of the table, in order.</summary>
        public ObservableCollection<TableColumnDefinition> TableColumnDefinitions { get; } = new ObservableCollection<TableColumnDefinition>();

        /// <summary>The rows of the table, in order.</summary>
        public ObservableCollection<TableRow> TableRows { get; } = new ObservableCollection<TableRow>();

        /// <summary>The space kept above and below each row.</summary>
        public double VerticalMargin { get; set; } = 4;

        private void TableColumnDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ColumnDefinitions.Clear();
            foreach (TableColumnDefinition column in TableColumnDefinitions)
                ColumnDefinitions.Add(column);
            LayOutRows();
        }

        private void LayOutRows()
        {
            foreach (TableRow row in TableRows)
                row.TakeCells();
            RowDefinitions.Clear();
            Children.Clear();
            for (int rowIndex = 0; rowIndex < TableRows.Count; rowIndex++)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                int columnIndex = 0;
                foreach (UIElement cell in TableRows[rowIndex].Cells)
                {
                    SetRow(cell, rowIndex);
                    SetColumn(cell, columnIndex);
                    if (cell is FrameworkElement element)
                    {
                        element.Margin = new Thickness(element.Margin.Left, VerticalMargin, element.Margin.Right, VerticalMargin);
                        if (columnIndex < TableColumnDefinitions.Count)
                        {
                            element.HorizontalAlignment = TableColumnDefinitions[columnIndex].HorizontalAlignment;
                            element.VerticalAlignment = TableColumnDefinitions[columnIndex].VerticalAlignment;
                        }
                    }
                    Children.Add(cell);
                    columnIndex++;
                }
            }
        }
    }
}

// Stand-in for the maker's framework class Lanlavik.Windows.Controls.SearchControl (assembly IW.Windows): the search box of a
// screen: Enter moves the current row of the grid it is attached to onto the next row (or the previous one, with Shift, in
// the Custom orientation) whose value in one of the columns searched matches the text typed, as the operator says; with
// incremental search every change of the text searches again from the current row.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Lanlavik.Data.Query;

namespace Lanlavik.Windows.Controls
{
    public class SearchControl : TextBox
    {
        public SearchControl()
        {
            TextChanged += (s, e) =>
            {
                if (WithIncrementalSearch)
                    Search(forward: true, fromCurrent: true);
            };
        }

        public SearchOrientation Orientation { get; set; } = SearchOrientation.Custom;

        public SearchOperatorType SearchOperator { get; set; }

        /// <summary>Whether a message tells that the search reached the end of the rows (else it starts again from the first).</summary>
        public bool DisplayMessageWhenEndSearchReached { get; set; } = true;

        /// <summary>Whether every change of the text searches again.</summary>
        public bool WithIncrementalSearch { get; set; } = true;

        /// <summary>Whether the box sets no margin of its own inside.</summary>
        public bool DisableInternalMargin { get; set; }

        /// <summary>The columns searched (by name).</summary>
        public ObservableCollection<QueryColumnDescription> ColumnDescriptions { get; } = new ObservableCollection<QueryColumnDescription>();

        /// <summary>The grid whose rows are searched (its current row is moved onto the match).</summary>
        public Selector AttachedDataGrid { get; set; }

        /// <summary>Raised when the search reached the end of the rows without a match.</summary>
        public event EventHandler EndSearchReached;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                bool forward = Orientation == SearchOrientation.Forward
                    || (Orientation == SearchOrientation.Custom && (Keyboard.Modifiers & ModifierKeys.Shift) == 0);
                Search(forward, fromCurrent: false);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>Moves the grid's current row onto the next (or previous) match; false when there is none.</summary>
        public bool Search(bool forward, bool fromCurrent)
        {
            if (AttachedDataGrid == null || string.IsNullOrEmpty(Text))
                return false;
            List<object> rows = AttachedDataGrid.Items.Cast<object>().Where(item => item != CollectionView.NewItemPlaceholder).ToList();
            if (rows.Count == 0)
                return false;
            List<string> paths = ColumnPaths().ToList();
            int start = rows.IndexOf(AttachedDataGrid.SelectedItem);
            for (int step = fromCurrent ? 0 : 1; step <= rows.Count; step++)
            {
                int index = start < 0 ? (forward ? step - 1 : rows.Count - step) : start + (forward ? step : -step);
                if (index < 0 || index >= rows.Count)
                {
                    if (DisplayMessageWhenEndSearchReached)
                    {
                        EndSearchReached?.Invoke(this, EventArgs.Empty);
                        return false;
                    }
                    index = (index + rows.Count) % rows.Count;
                }
                if (paths.Any(path => Matches(Read(rows[index], path))))
                {
                    AttachedDataGrid.SelectedItem = rows[index];
                    return true;
                }
            }
            return false;
        }

        private bool Matches(object value)
        {
            string text = value?.ToString();
            if (text == null)
                return false;
            switch (SearchOperator)
            {
                case SearchOperatorType.StartsWith:
                    return text.StartsWith(Text, StringComparison.CurrentCultureIgnoreCase);
                case SearchOperatorType.Equals:
                    return string.Equals(text, Text, StringComparison.CurrentCultureIgnoreCase);
                default:
                    return text.IndexOf(Text, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
        }

        /// <summary>The binding paths of the columns searched (a column found by its name in the attached grid).</summary>
        private IEnumerable<string> ColumnPaths()
        {
            IEnumerable<DataGridColumn> columns = AttachedDataGrid is DataGrid grid ? grid.Columns
                : AttachedDataGrid is DisplayDataItemsControl items ? items.Columns : Enumerable.Empty<DataGridColumn>();
            foreach (DataGridColumn column in columns)
            {
                string name = (column as IDisplayDataColumn)?.Name;
                if (name == null || !ColumnDescriptions.Any(description => description.ColumnName == name))
                    continue;
                if (column is DataGridBoundColumn bound && bound.Binding is Binding binding && binding.Path != null)
                    yield return binding.Path.Path;
            }
        }

        private static object Read(object row, string path)
        {
            object value = row;
            foreach (string part in path.Split('.'))
            {
                if (value == null)
                    return null;
                value = value.GetType().GetProperty(part)?.GetValue(value, null);
            }
            return value;
        }
    }
}

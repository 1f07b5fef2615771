// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedDataGrid (assembly IW.Windows): the
// framework's data grid; Sorted is raised once a column has been sorted. When the user leaves a cell of a new row, the
// grid copies into it the value the row above holds in that column, unless a PreviousDataValueCopying handler says it
// handled the copy. Its rows are the items of its Source. The user filters no column and opens no settings form here.
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedDataGrid : DataGrid
    {
        public static readonly System.Windows.DependencyProperty SourceProperty =
            System.Windows.DependencyProperty.Register("Source", typeof(object), typeof(ExtendedDataGrid),
                new System.Windows.PropertyMetadata(null, (d, e) => ((ExtendedDataGrid)d).ItemsSource = e.NewValue as IEnumerable));

        /// <summary>The display mode the grid shows its rows in (as text, as images...), the screen's.</summary>
        public static readonly System.Windows.DependencyProperty ViewModeProperty =
            System.Windows.DependencyProperty.Register("ViewMode", typeof(Lanlavik.Windows.Input.DisplayDataMode), typeof(ExtendedDataGrid), new System.Windows.PropertyMetadata(null));

        private DataGridCellInfo _previousCell;

        /// <summary>Raised before a key pressed in a row is handled; a handler setting Handled stops the grid's handling.</summary>
        public event EventHandler<BeginPreviewKeyDownEventArgs> BeginPreviewKeyDown;

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            this.BeginPreviewKeyDown?.Invoke(this, new BeginPreviewKeyDownEventArgs(e));
            base.OnPreviewKeyDown(e);
        }

        public Lanlavik.Windows.Input.DisplayDataMode ViewMode
        {
            get => (Lanlavik.Windows.Input.DisplayDataMode)GetValue(ViewModeProperty);
            set => SetValue(ViewModeProperty, value);
        }

        public static readonly System.Windows.DependencyProperty CommandTargetProperty =
            System.Windows.DependencyProperty.Register("CommandTarget", typeof(object), typeof(ExtendedDataGrid), new System.Windows.PropertyMetadata(null));

        /// <summary>Whether the user may sort the rows on a column (the grid's CanUserSortColumns).</summary>
        public bool CanSort
        {
            get => CanUserSortColumns;
            set => CanUserSortColumns = value;
        }

        /// <summary>What the grid's commands (add, delete...) are sent to (a control or the screen's manager); null: the grid itself.</summary>
        public object CommandTarget
        {
            get => GetValue(CommandTargetProperty);
            set => SetValue(CommandTargetProperty, value);
        }

        /// <summary>The list the grid shows (a list view of the module).</summary>
        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>Raised after the rows have been sorted on a column.</summary>
        public event EventHandler<Microsoft.Windows.Controls.DataGridColumnEventArgs> Sorted;

        /// <summary>Raised when the grid's settings form makes the group description of a column the user groups the rows
        /// on.</summary>
        public event EventHandler<SettingFormGeneratingGroupDescriptionEventArgs> SettingsFormGeneratingGroupDescription;

        /// <summary>The groups of columns shown under a common header.</summary>
        public System.Collections.ObjectModel.ObservableCollection<ExtendedDataGridColumnGroup> ColumnGroups { get; } =
            new System.Collections.ObjectModel.ObservableCollection<ExtendedDataGridColumnGroup>();

        /// <summary>The summary rows shown under the grid's rows.</summary>
        public System.Collections.ObjectModel.ObservableCollection<ExtendedDataGridInformationRow> InformationRows { get; } =
            new System.Collections.ObjectModel.ObservableCollection<ExtendedDataGridInformationRow>();

        /// <summary>Raised before the value of the row above is copied into the cell of a new row the user leaves.</summary>
        public event EventHandler<PreviousDataValueCopyingEventArgs> PreviousDataValueCopying;

        /// <summary>Drops the filter the user set on the rows, so every row shows again.</summary>
        public void ClearUserFilters()
        {
            Items.Filter = null;
        }

        /// <summary>Raised when the grid is given another list of rows (ItemsSource).</summary>
        public event System.Windows.DependencyPropertyChangedEventHandler ItemsSourceChanged;

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ItemsSourceChanged?.Invoke(this, new System.Windows.DependencyPropertyChangedEventArgs(ItemsSourceProperty, oldValue, newValue));
        }

        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            base.OnSorting(eventArgs);
            if (!eventArgs.Handled)
                this.Sorted?.Invoke(this, new Microsoft.Windows.Controls.DataGridColumnEventArgs(eventArgs.Column));
        }

        /// <summary>The column of the grid that its page names so (its x:Name), or null.</summary>
        public DataGridColumn GetColumnByName(string name)
        {
            DataGridColumn column = FindName(name) as DataGridColumn;
            return column != null && Columns.Contains(column) ? column : null;
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            DataGridCellInfo left = _previousCell;
            _previousCell = CurrentCell;
            if (left.Column == null || left.Item == null || Items.Count < 2)
                return;
            int index = Items.IndexOf(left.Item);
            bool isNewRow = index == Items.Count - 1 || (index == Items.Count - 2 && Items[Items.Count - 1] == CollectionView.NewItemPlaceholder);
            if (index < 1 || !isNewRow)
                return;
            object previousItem = Items[index - 1];
            var args = new PreviousDataValueCopyingEventArgs(left.Column, CurrentCell.Column, left.Item, previousItem);
            PreviousDataValueCopying?.Invoke(this, args);
            if (!args.Handled)
                CopyValue(left.Column, previousItem, left.Item);
        }

        /// <summary>Copies the value the column shows from one row's item to another's, when the other has none.</summary>
        private static void CopyValue(DataGridColumn column, object source, object target)
        {
            string path = ((column as DataGridBoundColumn)?.Binding as Binding)?.Path?.Path;
            if (string.IsNullOrEmpty(path) || path.Contains("."))
                return;
            PropertyInfo property = target.GetType().GetProperty(path);
            if (property == null || !property.CanWrite || !property.CanRead)
                return;
            object current = property.GetValue(target);
            if (current != null && !(current is string text && text.Length == 0) && !(current is IEnumerable && !(current is string)))
                return;
            property.SetValue(target, property.GetValue(source));
        }
    }

    /// <summary>The group description made for the column the user groups the grid's rows on, in the grid's settings form.</summary>
    public class SettingFormGeneratingGroupDescriptionEventArgs : EventArgs
    {
        public SettingFormGeneratingGroupDescriptionEventArgs(DataGridColumn column, GroupDescription groupDescription)
        {
            Column = column;
            GroupDescription = groupDescription;
        }

        public DataGridColumn Column { get; }

        /// <summary>The description the rows are grouped by; a handler may replace it.</summary>
        public GroupDescription GroupDescription { get; set; }
    }

    /// <summary>The cell of a new row the user leaves, and the row above whose value would be copied into it.</summary>
    public class PreviousDataValueCopyingEventArgs : EventArgs
    {
        public PreviousDataValueCopyingEventArgs(DataGridColumn lostFocusColumn, DataGridColumn currentColumn, object currentItem, object previousItem)
        {
            LostFocusColumn = lostFocusColumn;
            CurrentColumn = currentColumn;
            CurrentItem = currentItem;
            PreviousItem = previousItem;
        }

        /// <summary>The column of the cell left.</summary>
        public DataGridColumn LostFocusColumn { get; }

        /// <summary>The column of the cell entered.</summary>
        public DataGridColumn CurrentColumn { get; }

        public object CurrentItem { get; }

        public object PreviousItem { get; }

        /// <summary>Set by a handler that did the copy itself or stops it.</summary>
        public bool Handled { get; set; }
    }
}

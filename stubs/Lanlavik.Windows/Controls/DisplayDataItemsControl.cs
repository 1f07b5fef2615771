// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataItemsControl (assembly IW.Windows): the
// items control showing the rows of a screen's data in the columns it is given (a grid, or images in the image modes, each
// image read through ImagePathBinding and titled through ImageTitleBinding); its current row is its selected item. What the
// user may do with the rows (add, delete, resize, group) and how the Enter key moves are its settings.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataItemsControl : Selector
    {
        /// <summary>The columns each row shows.</summary>
        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();

        private DataGridCellInfo _currentCell;

        /// <summary>The cell the user is on (its row's item and its column); not valid while none. When the user leaves a
        /// cell of the new (last) row, the value of the row above is copied into it unless a PreviousDataValueCopying
        /// handler says it handled the copy, as the framework's grid does.</summary>
        public DataGridCellInfo CurrentCell
        {
            get => _currentCell;
            set
            {
                DataGridCellInfo left = _currentCell;
                _currentCell = value;
                if (left.Column == null || left.Item == null || Items.Count < 2)
                    return;
                int index = Items.IndexOf(left.Item);
                if (index < 1 || index != Items.Count - 1)
                    return;
                object previousItem = Items[index - 1];
                var args = new PreviousDataValueCopyingEventArgs(left.Column, value.Column, left.Item, previousItem);
                PreviousDataValueCopying?.Invoke(this, args);
                if (!args.Handled)
                    ExtendedDataGrid.CopyValue(left.Column, previousItem, left.Item);
            }
        }

        /// <summary>Raised before the value of the row above is copied into the cell of a new row the user leaves.</summary>
        public event EventHandler<PreviousDataValueCopyingEventArgs> PreviousDataValueCopying;

        /// <summary>Drops the filter the user set on the rows, so every row shows again.</summary>
        public void ClearUserFilters()
        {
            Items.Filter = null;
        }

        /// <summary>Raised before a key pressed in a row is handled; a handler setting Handled stops the control's handling.</summary>
        public event EventHandler<BeginPreviewKeyDownEventArgs> BeginPreviewKeyDown;

        /// <summary>Raised when an image of the image modes is double-clicked (the screen opens its item).</summary>
        public event EventHandler ImageDoubleClick;

        /// <summary>Raised when the image modes' adding item is clicked (the screen adds an item).</summary>
        public event EventHandler AddingItemClick;

        public bool CanUserAddRows { get; set; } = true;

        public bool CanUserDeleteRows { get; set; } = true;

        public bool CanUserResizeRows { get; set; } = true;

        /// <summary>Whether the user may group the rows by a column.</summary>
        public bool CanUserGroupColumns { get; set; }

        /// <summary>Whether the groups are shown expanded.</summary>
        public bool AutoExpandGroups { get; set; }

        /// <summary>Whether Enter moves to the next cell, as Tab does.</summary>
        public bool EnterLikeTab { get; set; }

        /// <summary>Width of the value column of a row's tool tip.</summary>
        public double ToolTipInformationColumnWidth { get; set; }

        /// <summary>Width of the label column of a row's tool tip.</summary>
        public double ToolTipLabelColumnWidth { get; set; }

        /// <summary>Where an item's image is read from (its path from the item), in the image modes.</summary>
        public Binding ImagePathBinding { get; set; }

        /// <summary>Where an item's title is read from (its path from the item), in the image modes.</summary>
        public Binding ImageTitleBinding { get; set; }

        /// <summary>Tells that an image was double-clicked.</summary>
        public void RaiseImageDoubleClick() => ImageDoubleClick?.Invoke(this, EventArgs.Empty);

        /// <summary>Tells that the adding item was clicked.</summary>
        public void RaiseAddingItemClick() => AddingItemClick?.Invoke(this, EventArgs.Empty);

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            this.BeginPreviewKeyDown?.Invoke(this, new BeginPreviewKeyDownEventArgs(e));
            base.OnPreviewKeyDown(e);
        }
    }
}

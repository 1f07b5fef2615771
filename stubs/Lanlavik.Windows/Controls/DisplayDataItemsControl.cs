// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataItemsControl (assembly IW.Windows): the
// framework's grid (an ExtendedDataGrid) showing the rows of a screen's data in the columns it is given (a grid, or images in the image modes, each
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
    public class DisplayDataItemsControl : ExtendedDataGrid
    {
        /// <summary>Raised when an image of the image modes is double-clicked (the screen opens its item).</summary>
        public event EventHandler ImageDoubleClick;

        /// <summary>Raised when the image modes' adding item is clicked (the screen adds an item).</summary>
        public event EventHandler AddingItemClick;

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
    }
}

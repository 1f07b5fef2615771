// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataItemsControl (assembly IW.Windows): the
// items control showing the rows of a screen's data in the columns it is given.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataItemsControl : ItemsControl
    {
        /// <summary>The columns each row shows.</summary>
        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();

        /// <summary>Raised before a key pressed in a row is handled.</summary>
        public event KeyEventHandler BeginPreviewKeyDown;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            this.BeginPreviewKeyDown?.Invoke(this, e);
            base.OnPreviewKeyDown(e);
        }
    }
}

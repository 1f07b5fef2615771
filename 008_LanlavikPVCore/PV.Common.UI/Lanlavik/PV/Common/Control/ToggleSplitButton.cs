using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// A button that stays pressed (checked) until clicked again, used for the map's on/off tools, with a menu of the
    /// tool's options (its items) opened beside it.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class ToggleSplitButton : ToggleButton
    {
        public ToggleSplitButton()
        {
            ContextMenu = new ContextMenu { ItemsSource = Items };
        }

        /// <summary>Whether the button is pressed (the tool on); never indeterminate.</summary>
        public new bool IsChecked
        {
            get => base.IsChecked == true;
            set => base.IsChecked = value;
        }

        /// <summary>The options of the tool, shown in the button's menu.</summary>
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }
}

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// A button that stays pressed (checked) until clicked again, used for the map's on/off tools; its menu items (the
    /// tool's options) open in a menu on a right click.
    /// </summary>
    [ContentProperty("Items")]
    public class ToggleSplitButton : ToggleButton
    {
        public ToggleSplitButton()
        {
            ContextMenu = new ContextMenu();
        }

        /// <summary>The menu items of the button's options.</summary>
        public ItemCollection Items => ContextMenu.Items;
    }
}

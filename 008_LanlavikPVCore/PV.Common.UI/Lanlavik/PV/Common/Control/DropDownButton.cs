using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// A button opening a drop-down under it (a tool's choices, as menu items); the drop-down closes on a click outside it.
    /// </summary>
    [ContentProperty("DropDownContent")]
    public class DropDownButton : ToggleButton
    {
        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        public DropDownButton()
        {
            _popup.PlacementTarget = this;
            _popup.Closed += (s, e) => IsChecked = false;
        }

        /// <summary>What the drop-down shows.</summary>
        public UIElement DropDownContent
        {
            get { return _popup.Child; }
            set { _popup.Child = value; }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            _popup.IsOpen = true;
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            _popup.IsOpen = false;
        }
    }
}

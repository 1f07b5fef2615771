using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// A button dropping down its content (a menu of actions, such as the map's cut tools) under it while it is pressed.
    /// </summary>
    [ContentProperty(nameof(DropDownContent))]
    public class DropDownButton : ToggleButton
    {
        private readonly Popup _popup;

        public DropDownButton()
        {
            _popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            _popup.Closed += (sender, e) => IsChecked = false;
        }

        /// <summary>What the button drops down.</summary>
        public object DropDownContent
        {
            get => _popup.Child;
            set => _popup.Child = value as System.Windows.UIElement ?? new ContentControl { Content = value };
        }

        protected override void OnChecked(System.Windows.RoutedEventArgs e)
        {
            base.OnChecked(e);
            _popup.IsOpen = true;
        }

        protected override void OnUnchecked(System.Windows.RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            _popup.IsOpen = false;
        }
    }
}

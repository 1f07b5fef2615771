using System.Windows;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    /// <summary>
    /// The popup of the map's overlapping objects, open at the mouse; the map closes it on Enter.
    /// </summary>
    public partial class OverlapPopup : UIControl
    {
        public OverlapPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Identifies the IsOpen dependency property.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(OverlapPopup), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Whether the popup is open.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
    }
}

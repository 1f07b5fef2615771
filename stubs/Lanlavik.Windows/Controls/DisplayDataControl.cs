// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataControl (assembly IW.Windows): a screen's
// master-detail layout: the master (its list) and, beside or below it as the layout says, the slave (the detail of the
// current item), which may be collapsed, hidden, or shown with the right the user has on it.
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Rights;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataControl : ContentControl
    {
        /// <summary>Where the slave stands against the master.</summary>
        public enum DisplayDataLayoutType
        {
            /// <summary>Below the master.</summary>
            Vertical,

            /// <summary>Beside the master.</summary>
            Horizontal
        }

        public static readonly DependencyProperty MasterProperty =
            DependencyProperty.Register("Master", typeof(FrameworkElement), typeof(DisplayDataControl), new FrameworkPropertyMetadata(null, (d, e) => ((DisplayDataControl)d).Arrange()));

        public static readonly DependencyProperty SlaveProperty =
            DependencyProperty.Register("Slave", typeof(FrameworkElement), typeof(DisplayDataControl), new FrameworkPropertyMetadata(null, (d, e) => ((DisplayDataControl)d).Arrange()));

        public static readonly DependencyProperty IsSlaveExpandedProperty =
            DependencyProperty.Register("IsSlaveExpanded", typeof(bool), typeof(DisplayDataControl),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DisplayDataControl)d).ApplySlaveVisibility()));

        public static readonly DependencyProperty SlaveVisibilityProperty =
            DependencyProperty.Register("SlaveVisibility", typeof(Visibility), typeof(DisplayDataControl),
                new FrameworkPropertyMetadata(Visibility.Visible, (d, e) => ((DisplayDataControl)d).ApplySlaveVisibility()));

        public static readonly DependencyProperty SlaveRightTypeProperty =
            DependencyProperty.Register("SlaveRightType", typeof(RightType), typeof(DisplayDataControl),
                new FrameworkPropertyMetadata(RightType.Modification, (d, e) => ((DisplayDataControl)d).ApplySlaveVisibility()));

        public static readonly DependencyProperty DisplayDataLayoutProperty =
            DependencyProperty.Register("DisplayDataLayout", typeof(DisplayDataLayoutType), typeof(DisplayDataControl),
                new FrameworkPropertyMetadata(DisplayDataLayoutType.Vertical, (d, e) => ((DisplayDataControl)d).Arrange()));

        private readonly DockPanel _panel = new DockPanel { LastChildFill = true };

        public DisplayDataControl()
        {
            Content = _panel;
        }

        /// <summary>The master part (the list).</summary>
        public FrameworkElement Master
        {
            get { return (FrameworkElement)GetValue(MasterProperty); }
            set { SetValue(MasterProperty, value); }
        }

        /// <summary>The slave part (the detail of the current item).</summary>
        public FrameworkElement Slave
        {
            get { return (FrameworkElement)GetValue(SlaveProperty); }
            set { SetValue(SlaveProperty, value); }
        }

        /// <summary>Whether the slave is expanded (else collapsed to its header).</summary>
        public bool IsSlaveExpanded
        {
            get { return (bool)GetValue(IsSlaveExpandedProperty); }
            set { SetValue(IsSlaveExpandedProperty, value); }
        }

        /// <summary>Whether the slave is shown at all.</summary>
        public Visibility SlaveVisibility
        {
            get { return (Visibility)GetValue(SlaveVisibilityProperty); }
            set { SetValue(SlaveVisibilityProperty, value); }
        }

        /// <summary>The user's right on the slave: with none, it is not shown; read-only, it cannot be edited.</summary>
        public RightType SlaveRightType
        {
            get { return (RightType)GetValue(SlaveRightTypeProperty); }
            set { SetValue(SlaveRightTypeProperty, value); }
        }

        public DisplayDataLayoutType DisplayDataLayout
        {
            get { return (DisplayDataLayoutType)GetValue(DisplayDataLayoutProperty); }
            set { SetValue(DisplayDataLayoutProperty, value); }
        }

        /// <summary>Whether the slave's tool tip (its title when collapsed) is shown.</summary>
        public bool IsSlaveTooltipVisible { get; set; } = true;

        private void Arrange()
        {
            _panel.Children.Clear();
            if (Slave != null)
            {
                DockPanel.SetDock(Slave, DisplayDataLayout == DisplayDataLayoutType.Vertical ? Dock.Bottom : Dock.Right);
                _panel.Children.Add(Slave);
            }
            if (Master != null)
                _panel.Children.Add(Master);
            ApplySlaveVisibility();
        }

        private void ApplySlaveVisibility()
        {
            if (Slave == null)
                return;
            bool shown = SlaveVisibility == Visibility.Visible && SlaveRightType != RightType.None;
            Slave.Visibility = !shown ? Visibility.Collapsed : IsSlaveExpanded ? Visibility.Visible : Visibility.Collapsed;
            Slave.IsEnabled = SlaveRightType != RightType.ReadOnly;
        }
    }
}

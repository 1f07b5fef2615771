/*
 * WPF control for map print settings that exposes the grip kind, scale kind and scale value as
 * dependency properties a binding updates two-way by default, plus two right-type properties. The
 * constructor links the xScale text box to Scale and sets the box's access right. Each later
 * ScaleKind change re-applies that right, so the box is editable only under a fixed scale.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Interaction logic for MapSettingsControl.xaml
    /// </summary>
    public partial class MapSettingsControl : UIControl
    {
        public MapGripKind GripKind
        {
            get { return (MapGripKind)GetValue(GripKindProperty); }
            set { SetValue(GripKindProperty, value); }
        }

        public ScaleKind ScaleKind
        {
            get { return (ScaleKind)GetValue(ScaleKindProperty); }
            set { SetValue(ScaleKindProperty, value); }
        }

        /// <summary>
        /// Runs from the ScaleKindProperty change callback, so the scale box's access follows each
        /// ScaleKind change.
        /// </summary>
        private void OnScaleKindPropertyChanged()
        {
            UpdateScaleRightType();
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// BindsTwoWayByDefault makes a binding on these properties write edits back to its source
        /// without stating Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty GripKindProperty = DependencyProperty.Register("GripKind", typeof(MapGripKind), typeof(MapSettingsControl), new FrameworkPropertyMetadata(MapGripKind.CM, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// WPF calls this callback only when the value changes, so the initial Global default never
        /// triggers it.
        /// </summary>
        public static readonly DependencyProperty ScaleKindProperty = DependencyProperty.Register("ScaleKind", typeof(ScaleKind), typeof(MapSettingsControl), new FrameworkPropertyMetadata(ScaleKind.Global, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (o, e) => (o as MapSettingsControl).OnScaleKindPropertyChanged()));
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(MapSettingsControl), new FrameworkPropertyMetadata((double)0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public RightType PrintScreenRightType
        {
            get { return (RightType)GetValue(PrintScreenRightTypeProperty); }
            set { SetValue(PrintScreenRightTypeProperty, value); }
        }
        public RightType PrintingZonesRightType
        {
            get { return (RightType)GetValue(PrintingZonesRightTypeProperty); }
            set { SetValue(PrintingZonesRightTypeProperty, value); }
        }
        /// <summary>
        /// Plain PropertyMetadata, so these default to ReadWrite and bind one-way unless a binding
        /// asks otherwise.
        /// </summary>
        public static readonly DependencyProperty PrintScreenRightTypeProperty = DependencyProperty.Register("PrintScreenRightType", typeof(RightType), typeof(MapSettingsControl), new PropertyMetadata(RightType.ReadWrite));
        public static readonly DependencyProperty PrintingZonesRightTypeProperty = DependencyProperty.Register("PrintingZonesRightType", typeof(RightType), typeof(MapSettingsControl), new PropertyMetadata(RightType.ReadWrite));

        public MapSettingsControl()
        {
            InitializeComponent();

            // The control itself is the data context, so the "Scale" path in the link below
            // resolves to this control's Scale property.
            xScale.DataContext = this;
            CreateDataLink(xScale, TextBox.TextProperty, "Scale");

            // The change callback never fires for the default value, so this call puts xScale in
            // its read-only starting state.
            UpdateScaleRightType();
        }

        private void UpdateScaleRightType()
        {
            // Fixed gives ReadWrite, so the user may type a scale; Global or any other kind gives
            // ReadOnly.
            FunctionManager.SetOverrideRightType(xScale, ScaleKind == ScaleKind.Fixed ? RightType.ReadWrite : RightType.ReadOnly);
        }
    }
}

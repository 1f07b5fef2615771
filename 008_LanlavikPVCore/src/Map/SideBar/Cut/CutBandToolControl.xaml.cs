/*
 * Side-bar control for the band cut tool. It follows the bound engine's active tool and mirrors
 * that tool's CutBand distance and area into the Distance and Surface properties, dividing by the
 * host module's unit conversions, and multiplies user edits back into the model. Model-to-view
 * updates are deferred through the dispatcher, and lock flags stop each side from echoing the
 * other's write. CutBand.State decides which panels are shown.
 */
using Lanlavik.IC.Core.Tools.Cut;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows;
using System;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Map.SideBar.Cut {
    /// <summary>
    /// Interaction logic for CutBandToolControl.xaml
    /// </summary>
    public partial class CutBandToolControl : UIControl {
        /// <summary>
        /// Held while a model area is copied into Surface, so SurfaceChanged does not write it
        /// back; SurfaceChanged also holds it while writing to the model.
        /// </summary>
        private bool _lockSurface;
        private bool _lockDistance;
        /// <summary>
        /// Held only while the reverse button toggles ClockwiseEdge, so a ClockwiseEdge
        /// notification raised during that toggle keeps the current distance instead of resetting
        /// it to 0.
        /// </summary>
        private bool lockDistanceRaz;

        public CutBandToolControl() {
            InitializeComponent();
            // The path is resolved against the DataContext. OneWay means the control never pushes
            // a tool back to the engine; each change of the active tool runs ToolChanged.
            var bindToPVMapEngine = new System.Windows.Data.Binding("PVMapEngine.ActiveTool") {
                Mode = System.Windows.Data.BindingMode.OneWay
            };
            System.Windows.Data.BindingOperations.SetBinding(
                this, ToolProperty, bindToPVMapEngine);
        }
        /// <summary>
        /// Distance in the module's display unit; every change not made under _lockDistance is
        /// converted and written to the CutBand.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DistanceProperty = System.Windows.DependencyProperty.Register(
                        "Distance",
                        typeof(double),
                        typeof(CutBandToolControl),
                        new System.Windows.UIPropertyMetadata((double)0, (d, e) => (d as CutBandToolControl).DistanceChanged()));
        public double Distance {
            get => (double)GetValue(DistanceProperty);
            set => SetValue(DistanceProperty, value);
        }
        public static readonly System.Windows.DependencyProperty SurfaceProperty = System.Windows.DependencyProperty.Register(
                        "Surface",
                        typeof(double),
                        typeof(CutBandToolControl),
                        new System.Windows.UIPropertyMetadata((double)0, (d, e) => (d as CutBandToolControl).SurfaceChanged()));
        public double Surface {
            get => (double)GetValue(SurfaceProperty);
            set => SetValue(SurfaceProperty, value);
        }
        /// <summary>
        /// Host module of the current tool, the source of both unit conversions; it is null while
        /// no tool is bound.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CurrentModuleProperty = System.Windows.DependencyProperty.Register(
                "CurrentModule",
                typeof(IMapModule),
                typeof(CutBandToolControl), new System.Windows.PropertyMetadata(null));
        private IMapModule CurrentModule {
            get => (IMapModule)GetValue(CurrentModuleProperty);
            set => SetValue(CurrentModuleProperty, value);
        }
        public static readonly System.Windows.DependencyProperty ToolProperty = System.Windows.DependencyProperty.Register(
                "Tool",
                typeof(CutBandTool),
                typeof(CutBandToolControl),
                new System.Windows.UIPropertyMetadata(null, (d, e) => (d as CutBandToolControl).ToolChanged(e)));
        private CutBandTool Tool {
            get => (CutBandTool)GetValue(ToolProperty);
            set => SetValue(ToolProperty, value);
        }
        /// <summary>
        /// The handler moves from the old CutBand to the new one so only the bound tool drives this
        /// control. Tool already holds the new value when this callback runs, so the visibility
        /// refresh reads the new state.
        /// </summary>
        private void ToolChanged(System.Windows.DependencyPropertyChangedEventArgs e) {
            if (e.OldValue != null) {
                ((CutBandTool)e.OldValue).CutBand.PropertyChanged -= CutBand_PropertyChanged;
            }
            if (e.NewValue != null) {
                ((CutBandTool)e.NewValue).CutBand.PropertyChanged += CutBand_PropertyChanged;
                InitComponentVisibility();
            }
            CurrentModule = (e.NewValue != null) ? ((CutBandTool)e.NewValue).HostModule : null;
        }
        private void CutBand_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "State":
                    InitComponentVisibility();
                    break;
                case "AreaMain": {
                        // The model value is divided by the conversion to get display units; for
                        // example, AreaMain 25000 with a Conversion of 10000 gives a Surface of
                        // 2.5.
                        var surface = Tool.CutBand.AreaMain / (double)CurrentModule.SurfaceLookupUnit.Conversion;
                        // Deferred to the current thread's dispatcher, so it runs after any
                        // SurfaceChanged that caused this notification has released its lock.
                        // Holding the lock around the assignment keeps SurfaceChanged from sending
                        // the same value back.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() => {
                            _lockSurface = true;
                            Surface = surface;
                            _lockSurface = false;
                        }));
                        break;
                    }
                case "Distance": {
                        var distance = Tool.CutBand.Distance / (double)CurrentModule.DistanceLookupUnit.Conversion;
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() => {
                            _lockDistance = true;
                            Distance = distance;
                            _lockDistance = false;
                        }));
                        break;
                    }
                // A ClockwiseEdge change from anywhere but the reverse button clears the distance
                // to 0.
                case "ClockwiseEdge":
                    if (!lockDistanceRaz) {
                        Tool.CutBand.Distance = 0;
                    }
                    break;
            }
        }
        /// <summary>
        /// This is the reverse of the model-to-view conversion. For example, Distance 2.5 with a
        /// Conversion of 100 writes 250 to the CutBand. Tool and CurrentModule are dereferenced
        /// without checks, so a tool with a host module must be bound.
        /// </summary>
        private void DistanceChanged() {
            if (!_lockDistance) {
                _lockDistance = true;
                Tool.CutBand.Distance = Distance * (double)CurrentModule.DistanceLookupUnit.Conversion;
                _lockDistance = false;
            }
        }

        /// <summary>
        /// Same pattern as DistanceChanged, for the area: the display value is multiplied by the
        /// surface conversion. Both Tool and CurrentModule must be set.
        /// </summary>
        private void SurfaceChanged() {
            if (!_lockSurface) {
                _lockSurface = true;
                Tool.CutBand.AreaMain = Surface * (double)CurrentModule.SurfaceLookupUnit.Conversion;
                _lockSurface = false;
            }
        }

        /// <summary>
        /// The three band states share one layout, and each point-selection state has its own. Any
        /// other state leaves the visibilities as they are.
        /// </summary>
        private void InitComponentVisibility() {
            switch (Tool.CutBand.State) {
                case ToolCutBand.States.ChangeClockwiseAndClose:
                case ToolCutBand.States.Close:
                case ToolCutBand.States.Unclose:
                    InitComponentVisibilityStateBand();
                    break;
                case ToolCutBand.States.SelectFirstPoint:
                    InitComponentVisibilityStatePointA();
                    break;
                case ToolCutBand.States.SelectSecondPoint:
                    InitComponentVisibilityStatePointB();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A whole-outline band shows the outline move hint and hides the extend and reverse
        /// controls; otherwise the edge hint, extend and reverse controls are shown. The
        /// distance/area input is visible in both cases.
        /// </summary>
        private void InitComponentVisibilityStateBand() {
            if (Tool.CutBand.WholeOutline) {
                xMoveOutlineInformationControl.Visibility = System.Windows.Visibility.Visible;
                xExtendCuttingLine.Visibility = System.Windows.Visibility.Collapsed;
                xReverseCutEdgeTwoLineButton.Visibility = System.Windows.Visibility.Collapsed;
            } else {
                xMoveCutEdgeInformationControl.Visibility = System.Windows.Visibility.Visible;
                xExtendCuttingLine.Visibility = System.Windows.Visibility.Visible;
                xReverseCutEdgeTwoLineButton.Visibility = System.Windows.Visibility.Visible;
            }
            xInputCutDistanceOrArea.Visibility = System.Windows.Visibility.Visible;

            xSelectFirstBornInformationControl.Visibility = System.Windows.Visibility.Collapsed;
            xSelectSecondBornInformationControl.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// While the first point is being picked, only the first-point hint is visible.
        /// </summary>
        private void InitComponentVisibilityStatePointA() {
            xMoveOutlineInformationControl.Visibility = System.Windows.Visibility.Collapsed;
            xMoveCutEdgeInformationControl.Visibility = System.Windows.Visibility.Collapsed;
            xReverseCutEdgeTwoLineButton.Visibility = System.Windows.Visibility.Collapsed;
            xExtendCuttingLine.Visibility = System.Windows.Visibility.Collapsed;
            xInputCutDistanceOrArea.Visibility = System.Windows.Visibility.Collapsed;

            xSelectFirstBornInformationControl.Visibility = System.Windows.Visibility.Visible;
            xSelectSecondBornInformationControl.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// While the second point is being picked, only the second-point hint is visible.
        /// </summary>
        private void InitComponentVisibilityStatePointB() {
            xMoveOutlineInformationControl.Visibility = System.Windows.Visibility.Collapsed;
            xMoveCutEdgeInformationControl.Visibility = System.Windows.Visibility.Collapsed;
            xReverseCutEdgeTwoLineButton.Visibility = System.Windows.Visibility.Collapsed;
            xExtendCuttingLine.Visibility = System.Windows.Visibility.Collapsed;
            xInputCutDistanceOrArea.Visibility = System.Windows.Visibility.Collapsed;

            xSelectFirstBornInformationControl.Visibility = System.Windows.Visibility.Collapsed;
            xSelectSecondBornInformationControl.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Preview handling runs the toggle on mouse down. The finally block clears lockDistanceRaz
        /// even if the setter throws, so later ClockwiseEdge changes still reset the distance.
        /// </summary>
        private void ReverseCutEdgeTwoLineButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            lockDistanceRaz = true;
            try {
                Tool.CutBand.ClockwiseEdge = !Tool.CutBand.ClockwiseEdge;
            } finally {
                lockDistanceRaz = false;
            }
        }

        /// <summary>
        /// Enter moves focus to the next element and then returns it to the surface box.
        /// </summary>
        private void SurfaceTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == Key.Return) {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                xSurfaceTextBox.Focus();
            }
        }

        /// <summary>
        /// Same focus round-trip for the distance box, which also selects its text so the next
        /// value typed replaces it.
        /// </summary>
        private void DistanceTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == Key.Return) {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                xDistanceTextBox.Focus();
                xDistanceTextBox.SelectAll();
            }
        }

    }
}

/*
 * Hosts the map control in a WPF user control and links it to the IMapModule held in DataContext.
 * The constructor wraps the map's engine in a PVMapEngine, turns on the map tools and sets how
 * selected and hovered objects are drawn. The DataContextChanged handler and the Loaded handler
 * attach the module's events, the Delete key binding and the renderer choice. Back, Enter and
 * Escape are routed to the module's CurrentModule. Edit and cut dialogs use a detail control
 * chosen by the module's type. Changes from the shared ScalingHelper update the layout transform,
 * the DPI and the label scale, and Dispose detaches all of it again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Common.Imaging.Filters;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Representation;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Measure;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Import.Raster;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.PrintingZone;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.StatusBar;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.ZDH;
using Lanlavik.PV.Core.Map.SNA;
using Lanlavik.PV.Core.Settings;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Map.SNA;

using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject;
using Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.PV.Core.Map.SIE.InputSIE;
using Lanlavik.PV.Core.Map.ZDH.InputZDH;

using Lanlavik.IC.Core.UI;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Scaling;
using IW = Lanlavik.Windows;
using Lanlavik.PV.Common.Map.Znt;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    /// <summary>
    /// Logique d'interaction pour UIMapControl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "WPF")]
    public partial class UIMapControl : UIControl, IDisposable
    {
        #region Variable
        /// <summary>
        /// Drives the diagnosis tooltip. Its Updated event reopens xToolTip, the Loaded handler
        /// sets its MainModule, and ShowModale clears MainModule while a dialog is open. It is null
        /// after Dispose.
        /// </summary>
        private ToolTipControler _toolTipCtrl;
        /// <summary>
        /// Set by both Dispose paths, so any later Dispose call returns at once.
        /// </summary>
        private bool _disposed;


        #endregion Variable
        #region Property
        /// <summary>
        /// Null whenever DataContext is not an IMapModule. Handlers that use it without a check,
        /// such as Instance_PropertyChanged and SetScaleBarUnitType, assume a module has been set.
        /// </summary>
        public IMapModule Module
        {
            get
            {
                return DataContext as IMapModule;
            }
        }

        public MapControl MapControl
        {
            get { return xMapControl;}
        }

        /// <summary>
        /// A read-only dependency property. Only code holding EnginePropertyKey can set it, and
        /// that happens once, in the constructor. Bindings can still read it.
        /// </summary>
        public PVMapEngine Engine
        {
            get { return (PVMapEngine)GetValue(EngineProperty); }
            private set { SetValue(EnginePropertyKey, value); }
        }

        /// <summary>
        /// The key is private, so outside code cannot write Engine even through SetValue.
        /// </summary>
        private static readonly DependencyPropertyKey EnginePropertyKey =
            DependencyProperty.RegisterReadOnly("Engine", typeof(PVMapEngine), typeof(UIMapControl), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty EngineProperty = EnginePropertyKey.DependencyProperty;
        #endregion Property

        /// <summary>
        /// The render mode last applied by UpdateRender. InputMapSettings_Notified compares against
        /// it so the renderers are rebuilt only when the soft-render setting actually changes.
        /// </summary>
        private bool _isSoftRender;
        #region Constructor

        /// <summary>
        /// Contructeur
        /// </summary>
        public UIMapControl()
        {
            _toolTipCtrl = new ToolTipControler();

            InitializeComponent();

            // Must come after InitializeComponent, because the generated InitializeComponent is
            // what creates the named xMapControl whose MapEngine is wrapped here.
            Engine = new PVMapEngine(xMapControl.MapEngine);
            InitializeMapControl();

            CreateInputBindings();

            // ScalingHelper.Instance is shared, so this subscription keeps the control reachable
            // until Dispose removes it.
            ScalingHelper.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Instance_PropertyChanged);
            _toolTipCtrl.Updated += new EventHandler(ToolTipCtrl_Updated);

            // The tooltip stays hidden until the controller raises Updated with something to show.
            xToolTip.IsOpen = false;
            xToolTip.Visibility = Visibility.Collapsed;

            xMapControl.IsVisibleChanged += UIMapControl_IsVisibleChanged;
            DataContextChanged += UIMapControl_DataContextChanged;

            // PropertyChanged reports only later changes, so the current scale, DPI and label size
            // are applied once here.
            UpdateScaleTransform();
            UpdateDpi();
            UpdateSizeLabel();
        }

        /// <summary>
        /// Detaches from the previous module before attaching to the new one, so at most one
        /// module's events and Delete binding are active at a time.
        /// </summary>
        void UIMapControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                var mapModule = e.OldValue as IMapModule;
                mapModule.InstanceFor(SettingsNotifierDescriptions.InputMapSettingsNotifierDescription).Notified -= InputMapSettings_Notified;
                mapModule.ShowCutModale -= UIMapControl_ShowCutModale;
                // Removes only the Delete-key bindings bound to the old module's DeleteCommand, so
                // the right-click DistanceHelper binding survives. ToList copies the matches
                // first, because InputBindings cannot be changed while it is being enumerated.
                foreach (InputBinding oldBinding in InputBindings.OfType<InputBinding>().Where(b => b.Command == mapModule.DeleteCommand && b.Gesture is KeyGesture kg && kg.Key == Key.Delete).ToList())
                {
                    InputBindings.Remove(oldBinding);
                }
                // Stops the selection from asking the old module for status-bar labels.
                Engine.Selection.GetMapObjectLabel = null;
            }

            if (e.NewValue != null)
            {
                IMapModule module = e.NewValue as IMapModule;
                // Invariant formatting keeps the name free of culture effects. A MapKind printed
                // as X gives the name "MapControl_X".
                Engine.Name = FormattableString.Invariant($"MapControl_{module.MapKind}");

                KeyGesture deleteKeyGesture = new KeyGesture(Key.Delete);
                InputBinding deleteInputBinding = new InputBinding(module.DeleteCommand, deleteKeyGesture);
                InputBindings.Add(deleteInputBinding);

                module.InstanceFor(SettingsNotifierDescriptions.InputMapSettingsNotifierDescription).Notified += InputMapSettings_Notified;
                module.ShowCutModale += UIMapControl_ShowCutModale;
                // Wraps the id in a one-item sequence and asks the current sub-module for its
                // views. It returns the first view's StatusBarLabel, or null when there is no
                // CurrentModule or no matching view. The lambda captures the new module, not the
                // old one.
                Engine.Selection.GetMapObjectLabel = id => module.CurrentModule?.GetIMapObjectViews(id.Yield()).FirstOrDefault()?.StatusBarLabel;
            }
        }

        #endregion Constructor

        #region Destructor
        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~UIMapControl()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        #endregion Destructor

        #region Implement IDisposable
        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        private void Dispose(bool disposing)
        {
            // Guards against running the cleanup twice, whether through Dispose or through the
            // finalizer.
            if (_disposed)
            {
                return;
            }

            // The finalizer thread cannot touch dependency properties or WPF elements.
            if (!disposing)
            {
                _disposed = true;
                return;
            }

            // Managed cleanup runs in this order: close the engine, unhook events, then clear
            // DataContext. Setting DataContext to null raises DataContextChanged, which detaches
            // the module's events and the Delete binding before the map control is disposed.
            Engine.Close();

            // NOTE: Leave out the finalizer altogether if this class doesn't
            // own unmanaged resources, but leave the other methods
            // exactly as they are.
            xMapControl.IsVisibleChanged -= UIMapControl_IsVisibleChanged;

            // A new delegate instance still removes the handler, because delegates compare equal
            // by target and method.
            ScalingHelper.Instance.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Instance_PropertyChanged);

            DataContext = null;
            // After this, _toolTipCtrl is null, so ShowModale and the Loaded handler must not run
            // on a disposed control.
            _toolTipCtrl.Dispose();
            xMapControl.Dispose();

            _toolTipCtrl = null;
            _disposed = true;
        }

        /// <summary>
        /// Runs the managed cleanup path, then tells the GC to skip the finalizer, since there is
        /// nothing left for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Ce code est ajouté pour implémenter correctement le modèle supprimable.
            GC.SuppressFinalize(this);

        }

        #endregion Implement IDisposable

        #region Event
        /// <summary>
        /// Closes and collapses the tooltip, rebinds its target and content to the controller's
        /// current MapObjectView, then reopens it only if the controller is Visible. The content is
        /// assumed to be a DiagnosisToolTipControl.
        /// </summary>
        void ToolTipCtrl_Updated(object sender, EventArgs e)
        {
            xToolTip.IsOpen = false;
            xToolTip.Visibility = Visibility.Collapsed;

            xToolTip.PlacementTarget = this;
            (xToolTip.Content as DiagnosisToolTipControl).DataContext = _toolTipCtrl.MapObjectView;

            xToolTip.IsOpen = _toolTipCtrl.Visible;
            xToolTip.Visibility = _toolTipCtrl.Visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion Event

        #region Private Method

        /// <summary>
        /// Turns on pan, zoom, select, angle change, general and copy-paste, and turns off
        /// attraction. Copy is bound to Ctrl+Alt+C, while Cut and Paste have no key. The selection
        /// aspect is set before the measure tool is configured.
        /// </summary>
        private void InitializeMapControl()
        {
            ToolManager toolManager = xMapControl.ToolManager;

            toolManager.AngleChange.Active = true;
            toolManager.Pan.Active = true;
            toolManager.Zoom.Active = true;
            toolManager.Select.Active = true;
            toolManager.General.Active = true;
            toolManager.Attraction.Active = false;
            toolManager.Sheet.ActiveSheetAlwaysOnTop = true;
            toolManager.Zoom.ScaleMin = 25;

            toolManager.CopyPaste.Active = true;
            toolManager.CopyPaste.CopyModifierKey = ConsoleModifiers.Control | ConsoleModifiers.Alt;
            toolManager.CopyPaste.CopyKey = Keys.C;
            toolManager.CopyPaste.CutKey = Keys.None;
            toolManager.CopyPaste.PasteKey = Keys.None;

            toolManager.DistanceHelper.Distance = 50;
            toolManager.Union.Tolerance = 0.5;
            InitializeSelectAspect();

            InitializeToolMeasure();
        }

        /// <summary>
        /// Clears both cancel keys of the measure tool and gives all five of its label kinds one
        /// shared style id, so every measure label looks the same.
        /// </summary>
        private void InitializeToolMeasure()
        {
            ToolMeasure tool = xMapControl.ToolManager.Measure;

            tool.CancelAllKey = Keys.None;
            tool.CancelKey = Keys.None;

            tool.LabelStyleId = UIMapHelper.DistanceMeasureLabelStyleId;
            tool.LineFollowerLabelStyleId = UIMapHelper.DistanceMeasureLabelStyleId;
            tool.SurfaceLabelStyleId = UIMapHelper.DistanceMeasureLabelStyleId;
            tool.SurfaceLeftLineLabelStyleId = UIMapHelper.DistanceMeasureLabelStyleId;
            tool.SurfaceRightLineLabelStyleId = UIMapHelper.DistanceMeasureLabelStyleId;
        }

        /// <summary>
        /// Registers a new image filter holding a single color matrix: brightness 0.5 multiplied by
        /// the luminance matrix. Both aspects use that filter for point icons. The selection aspect
        /// draws an opaque orange outline of width 3 with a back-diagonal hatch and a transparent
        /// fill. The fly-over aspect has no hatch and uses orange at alpha 128, about half opacity,
        /// for fills and lines.
        /// </summary>
        private void InitializeSelectAspect()
        {
            // A new Guid per control, so each instance owns its own filter entry in the tool
            // manager.
            Guid flyOverColorMatrix = Guid.NewGuid();
            xMapControl.ToolManager.IO.CreateImageFilters(flyOverColorMatrix.Yield());

            CompositeFilter color = new CompositeFilter();
            color.Childs.Add(new ColorMatrixFilter(IC.Common.Imaging.ColorMatrix.GetBrightness(0.5f) * IC.Common.Imaging.ColorMatrix.GetLuminance()));
            xMapControl.ToolManager.IO.UpdateImageFilter(flyOverColorMatrix, color);

            AspectOver aspectSelect = new AspectOver();
            aspectSelect.Surface.PatternIconId = string.Empty;
            aspectSelect.Surface.LineStyle = LineStyle.Solid;
            aspectSelect.Surface.HatchType = HatchTypes.Bdiagonal;
            aspectSelect.Surface.HatchColor = System.Drawing.Color.Orange;
            aspectSelect.Surface.FillColor = System.Drawing.Color.Transparent;
            aspectSelect.Surface.LineColor = System.Drawing.Color.Orange;
            aspectSelect.Surface.LineWidth = 3;
            aspectSelect.Point.IconBlendColor = System.Drawing.Color.Orange;
            aspectSelect.Point.IconFilterId = flyOverColorMatrix;
            aspectSelect.Line.PatternColor = System.Drawing.Color.Orange;
            aspectSelect.Line.PixFrontColor = System.Drawing.Color.Orange;
            aspectSelect.Line.PixBackColor = System.Drawing.Color.Orange;
            aspectSelect.Line.RealFrontColor = System.Drawing.Color.Orange;
            aspectSelect.Line.RealBackColor = System.Drawing.Color.Orange;
            xMapControl.ToolManager.Select.SetSelectAspect(aspectSelect);

            AspectOver aspectFlyOver = new AspectOver();
            aspectFlyOver.Surface.PatternIconId = string.Empty;
            aspectFlyOver.Surface.LineStyle = LineStyle.Solid;
            aspectFlyOver.Surface.HatchType = HatchTypes.None;
            aspectFlyOver.Surface.HatchColor = System.Drawing.Color.Orange;
            aspectFlyOver.Surface.FillColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.Orange);
            aspectFlyOver.Surface.LineColor = System.Drawing.Color.Orange;
            aspectFlyOver.Surface.LineWidth = 3;
            aspectFlyOver.Point.IconBlendColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.Orange);
            aspectFlyOver.Point.IconFilterId = flyOverColorMatrix;
            aspectFlyOver.Line.PatternColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.Orange);
            aspectFlyOver.Line.PixFrontColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.Orange);
            aspectFlyOver.Line.PixBackColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.Orange);
            aspectFlyOver.Line.RealFrontColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.Orange);
            aspectFlyOver.Line.RealBackColor = System.Drawing.Color.FromArgb(128, System.Drawing.Color.Orange);
            xMapControl.ToolManager.Select.SetFlyOverAspect(aspectFlyOver);
        }

        /// <summary>
        /// Maps ScalingHelper property names to the matching update; any other name is ignored. A
        /// ScaleFactor change also resizes the labels of an active MoveLabelTool, so labels being
        /// moved follow the new size right away.
        /// </summary>
        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScaleFactor":
                    UpdateSizeLabel();
                    if (Module.PVMapEngine.ActiveTool is MoveLabelTool moveTl)
                    {
                        moveTl.UpdateLabelSize();
                    }
                    break;
                case "TotalScaleFactor":
                    UpdateScaleTransform();
                    break;
                case "ScreenSize":
                    UpdateDpi();
                    break;
            }
        }

        private void UpdateScaleTransform()
        {
            // Uses the inverse factor on both axes, so scaling stays uniform. As a LayoutTransform
            // it also changes the size WPF measures for the map.
            xMapControl.LayoutTransform = new ScaleTransform(ScalingHelper.InverseTotalScaleFactor, ScalingHelper.InverseTotalScaleFactor);
        }

        private void UpdateSizeLabel()
        {
            // Converts ScaleFactor into the engine's multiplier. For example, 150 becomes 1.5 and
            // 100 becomes 1.0.
            Engine.LabelScaleFactor = ScalingHelper.ScaleFactor * 0.01;
        }

        private void UpdateDpi()
        {
            // Read again whenever ScalingHelper reports a ScreenSize change.
            xMapControl.Dpi = UIMapHelper.GetScreenDpi();
        }

        /// <summary>
        /// Enter with the overlap popup open confirms the current module's cancelable selection and
        /// closes the popup. One Enter press also reaches HandleEnterKeyDown on key down, before
        /// this runs. base.OnKeyUp is always called.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Return && xOverlapPopup.IsOpen)
            {
                // Assumes DataContext is an IMapModule whenever the overlap popup is open.
                var currentModule = (DataContext as IMapModule).CurrentModule;
                if (currentModule != null)
                {
                    currentModule.ValidateCancelableSelection();
                }
                xOverlapPopup.IsOpen = false;
            }
            base.OnKeyUp(e);
        }

        private void CreateInputBindings()
        {
            // Binds a right-click on the control to the DistanceHelper tool. Because this
            // binding's command is not a DeleteCommand, DataContext changes leave it in place.
            this.InputBindings.Add(new InputBinding(new DistanceHelperRightClicCommand { Tool = xMapControl.ToolManager.DistanceHelper }, new MouseGesture(MouseAction.RightClick)));
        }

        /// <summary>
        /// Returns without touching e.DialogResult when the module has no detail control. The
        /// tooltip's MainModule is cleared while the modal dialog is shown and put back, even if it
        /// was null, once ShowDialog returns.
        /// </summary>
        public void ShowModale(IMapModule module, ShowModaleEventArgs e)
        {
            FrameworkElement detailImage = GetDetailImageModale(module);
            if (detailImage == null)
            {
                return;
            }

            UIModalForm pvslm = new UIModalForm(module, detailImage, GetTitleFromModule(module));

            IMapModule saveModule = _toolTipCtrl.MainModule;
            _toolTipCtrl.MainModule = null;
            e.DialogResult = pvslm.ShowDialog(false);
            _toolTipCtrl.MainModule = saveModule;
        }

        /// <summary>
        /// Tests the module's type in order, and the first match wins, so a type deriving from a
        /// listed one takes the earlier branch. Most branches bind the detail control to
        /// CurrentItems.CurrentItem. The plot branch binds to the module itself and sets a minimum
        /// width. The fertilizing branch sets a minimum width and height. The last two branches are
        /// empty because the assignment inside the condition already does the work. The result is
        /// null when nothing matches.
        /// </summary>
        private static FrameworkElement GetDetailImageModale(IMapModule module)
        {
            FrameworkElement detailImage = null;
            if (module is InputIsletModule)
            {
                detailImage = new InputIsletDetailControl();
                detailImage.DataContext = (module as InputIsletModule).CurrentItems.CurrentItem;
            }
            else if (module is InputPlotModule)
            {    
                detailImage = new InputPlotDetailControl();
                detailImage.MinWidth = 1016.0d;
                detailImage.DataContext = module;
            }
            else if (module is Fertilizing.InputFertiModule)
            {
                detailImage = new Fertilizing.InputFertiDetailControl();
                detailImage.MinWidth = 1022.0d;
                detailImage.MinHeight = 310.0d;
                detailImage.DataContext = (module as Fertilizing.InputFertiModule).CurrentItems.CurrentItem;
            }
            else if (module is InputSoilAnalysisModule)
            {
                detailImage = new InputSoilAnalysisDetailControl();
                detailImage.DataContext = (module as InputSoilAnalysisModule).CurrentItems.CurrentItem;
            }
            else if (module is InputSecondaryObjectModule)
            {
                detailImage = new InputSecondaryObjectDetailControl();
                detailImage.DataContext = (module as InputSecondaryObjectModule).CurrentItems.CurrentItem;
            }
            else if (module is InputCadastralPlotModule)
            {
                detailImage = new InputCadastralPlotDetailControl();
                detailImage.DataContext = (module as InputCadastralPlotModule).CurrentItems.CurrentItem;
            }
            else if (module is InputPlantedGrapeModule)
            {
                detailImage = new InputPlantedGrapeDetailControl();
                detailImage.DataContext = (module as InputPlantedGrapeModule).CurrentItems.CurrentItem;
            }
            else if (module is InputSpreadingUnitModule)
            {
                detailImage = new InputSpreadingUnitDetailControl();
                detailImage.DataContext = (module as InputSpreadingUnitModule).CurrentItems.CurrentItem;
            }
            else if (module is InputExcludedSPAreaModule)
            {
                detailImage = new InputExcludedSPAreaDetailControl();
                detailImage.DataContext = (module as InputExcludedSPAreaModule).CurrentItems.CurrentItem;
            }
            else if (module is InputExclusionSPZoneModule)
            {
                detailImage = new InputExclusionSPZoneDetailControl();
                detailImage.DataContext = (module as InputExclusionSPZoneModule).CurrentItems.CurrentItem;
            }
            else if (module is InputPrintingZoneModule)
            {
                detailImage = new InputPrintingZoneDetailControl();
                detailImage.DataContext = (module as InputPrintingZoneModule).CurrentItems.CurrentItem;
            }
            else if (module is InputExcludedZntAreaModule)
            {
                detailImage = new InputExcludedZntAreaDetailControl();
                detailImage.DataContext = (module as InputExcludedZntAreaModule).CurrentItems.CurrentItem;
            }
            else if (module is InputExclusionZntZoneModule)
            {
                detailImage = new InputExclusionZntZoneDetailControl();
                detailImage.DataContext = (module as InputExclusionZntZoneModule).CurrentItems.CurrentItem;
            }
            else if ((detailImage = GetDetailImageModaleSpread(module)) != null)
            {
            }
            else if ((detailImage = GetDetailImagePac(module)) != null)
            {
            }

            return detailImage;
        }

        /// <summary>
        /// Handles the three spreading exclusion module types and returns null for anything else,
        /// so the caller can try the next helper.
        /// </summary>
        private static FrameworkElement GetDetailImageModaleSpread(IMapModule module)
        {
            if (module is InputExclusionCauseModule)
            {
                FrameworkElement detailImage = new InputExclusionCauseDetailControl();
                detailImage.DataContext = (module as InputExclusionCauseModule).CurrentItems.CurrentItem;
                return detailImage;
            }

            if (module is InputExclusionZoneModule)
            {
                FrameworkElement detailImage = new InputExclusionZoneDetailControl();
                detailImage.DataContext = (module as InputExclusionZoneModule).CurrentItems.CurrentItem;
                return detailImage;
            }

            if (module is InputExcludedAreaModule)
            {
                FrameworkElement detailImage = new InputExcludedAreaDetailControl();
                detailImage.DataContext = (module as InputExcludedAreaModule).CurrentItems.CurrentItem;
                return detailImage;
            }

            return null;
        }

        /// <summary>
        /// Same pattern for the SIE, ZDH and Sna input modules. Null means no dialog can be shown.
        /// </summary>
        private static FrameworkElement GetDetailImagePac(IMapModule module)
        {
            if (module is InputSIEModule)
            {
                FrameworkElement detailImage = new InputSIEDetailControl();
                detailImage.DataContext = (module as InputSIEModule).CurrentItems.CurrentItem;
                return detailImage;
            }

            if (module is InputZDHModule)
            {
                FrameworkElement detailImage = new InputZDHDetailControl();
                detailImage.DataContext = (module as InputZDHModule).CurrentItems.CurrentItem;
                return detailImage;
            }

            if (module is InputSnaModule)
            {
                FrameworkElement detailImage = new InputSnaDetailControl();
                detailImage.DataContext = (module as InputSnaModule).CurrentItems.CurrentItem;
                return detailImage;
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string when the module is null or has no current view. An object being
        /// added takes the TitleAddId text, or keeps the modification text when TitleAddId is null.
        /// An existing object gets the modification text plus its TitleImage. For example, "Edit"
        /// and "P1" give "Edit : P1". The view is assumed to implement IUpdatableObject.
        /// </summary>
        private static string GetTitleFromModule(IMapModule module)
        {
            string titleForm = string.Empty;
            if (module == null)
                return titleForm;

            IMapObjectView currentImapObjectView = module.GetCurrentMapObjectView();
            if (currentImapObjectView == null)
            {
                return titleForm;
            }
            if (module.TitleModificationId != null)
            {
                titleForm = ApplicationResources.Instance.GetString(module.TitleModificationId);
            }

            if ((currentImapObjectView as IUpdatableObject).IsAdding)
            {
                if (module.TitleAddId != null)
                {
                    titleForm = ApplicationResources.Instance.GetString(module.TitleAddId);
                }
            }
            else
            {
                if (module.TitleModificationId != null)
                {
                    titleForm = ApplicationResources.Instance.GetString(module.TitleModificationId);
                    titleForm = titleForm + " : " + currentImapObjectView.TitleImage;
                }
            }

            return titleForm;
        }

        /// <summary>
        /// Runs once: it detaches itself from Loaded after attaching the module and tool events. It
        /// then applies the saved soft-render setting and the scale-bar unit, and only then hands
        /// the module to the tooltip controller. DataContext must already hold an IMapModule when
        /// this runs.
        /// </summary>
        private void UIMapControl_Loaded(object sender, RoutedEventArgs e)
        {
            IMapModule module = DataContext as IMapModule;

            module.MapFocus += new EventHandler<EventArgs>(UIMapControl_Focus);
            module.ShowImportRasterWizard += new EventHandler<EventArgs>(UIMapControl_ShowImportRasterWizard);
            module.ShowThemeSettings += new EventHandler<ThemeSettingsEventArgs>(CurrentModule_ShowThemeSettings);
            xMapControl.ToolManager.ToolStarted += new EventHandler<ToolEventArgs>(ToolManager_ToolStarted);
            Loaded -= UIMapControl_Loaded;

            UpdateRender(SettingsManager.GetSettings<MapSettings>().MapUserSettings.SoftRender);

            SetScaleBarUnitType();

            _toolTipCtrl.MainModule = module;

        }

        /// <summary>
        /// Maps the module's unit system onto the scale bar. Any other UnitSystemKind throws
        /// NotImplementedException, so a new kind needs its own case here.
        /// </summary>
        private void SetScaleBarUnitType()
        {
            switch (Module.DistanceLookupUnit.UnitSystemKind)
            {
                case UnitSystemKind.Metric:
                    xMapControl.MapEngine.Content.Settings.ScaleBar.UnitType = UnitTypes.Metric;
                    break;
                case UnitSystemKind.Imperial:
                    xMapControl.MapEngine.Content.Settings.ScaleBar.UnitType = UnitTypes.Imperial;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private void UIMapControl_Focus(object sender, EventArgs e)
        {
            xMapControl.Focus();
        }

        /// <summary>
        /// BeginUpdate and EndUpdate bracket both changes, so the renderer set is replaced in one
        /// step. The default renderer follows the flag, hardware or software, while the fallback is
        /// always software.
        /// </summary>
        private void UpdateRender(bool isSoftRender)
        {
            _isSoftRender = isSoftRender;
            xMapControl.Renderers.BeginUpdate();
            xMapControl.Renderers.SetDefault(new ControlRendererGl2Factory(_isSoftRender ? RenderingType.Software : RenderingType.Hardware));
            xMapControl.Renderers.SetFallback(new ControlRendererGl2Factory(RenderingType.Software));
            xMapControl.Renderers.EndUpdate();
        }

        /// <summary>
        /// Skips the renderer rebuild when the notified setting matches the mode already applied.
        /// </summary>
        private void InputMapSettings_Notified(object sender, InputMapSettingsNotifierEventArgs e)
        {
            if (_isSoftRender != e.Settings.MapUserSettings.SoftRender)
            {
                UpdateRender(e.Settings.MapUserSettings.SoftRender);
            }
        }

        /// <summary>
        /// Shows the raster import wizard modally for the module's engine and active sheet.
        /// </summary>
        private void UIMapControl_ShowImportRasterWizard(object sender, EventArgs e)
        {
            WizardImportRasterForm wizard = new WizardImportRasterForm(Module.PVMapEngine, Module.LookupActiveSheet);
            wizard.ShowDialog(DialogHostButton.CloseAnnuler);
        }

        private void CurrentModule_ShowThemeSettings(object sender, ThemeSettingsEventArgs e)
        {
            // The using block disposes the form after the dialog closes. The result is passed back
            // through e, and the legend is refreshed only on Ok.
            using (ConfigThemeForm configThemeForm = new ConfigThemeForm(Module))
            {
                configThemeForm.Sheet = e.Sheet;
                e.DialogResult = configThemeForm.ShowDialog(DialogHostButton.OkCancel); if (e.DialogResult == DialogResult.Ok)
                {
                    Module.RefreshLegend();
                }
            }
        }

        /// <summary>
        /// Moves keyboard focus to the map whenever any tool starts, so later key presses reach the
        /// map.
        /// </summary>
        private void ToolManager_ToolStarted(object sender, ToolEventArgs e)
        {
            xMapControl.Focus();
        }

        /// <summary>
        /// When the map becomes visible, focusing is deferred to ApplicationIdle so it happens
        /// after pending layout and rendering. Becoming hidden does nothing.
        /// </summary>
        private void UIMapControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                {
                    xMapControl.Focus();
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// In non-map mode, or with the main sheet active, this returns without setting
        /// e.IsValidate. Plot, islet and planted-grape modules get a cut dialog, and e.IsValidate
        /// is true only when it closes with Ok. Any other sender is accepted without a dialog.
        /// </summary>
        private void UIMapControl_ShowCutModale(object sender, CutEventArgs e)
        {
            if (!Module.IsMapMode || Module.IsMainSheetActive)
            {
                return;
            }
            if (sender is InputPlotModule)
            {
                var psm = new UIModalForm(sender as IUIModule, new CutPlotControl(), ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.CutAField"));
                e.IsValidate = psm.ShowDialog(false) == DialogResult.Ok;
            }
            else if (sender is InputIsletModule)
            {
                using (var psm = new UIModalForm(sender as IUIModule, new CutIsletControl(),
                    ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.CutAnIslet")))
                    e.IsValidate = psm.ShowDialog(false) == DialogResult.Ok;
            }
            else if (sender is InputPlantedGrapeModule)
            {
                var psm = new UIModalForm(sender as IUIModule, new CutPlantedGrapeControl(),
                    ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.CutPlantedGrapeControl.CutAPlantedGrape"));
                e.IsValidate = psm.ShowDialog(false) == DialogResult.Ok;
            }
            else
            {
                e.IsValidate = true;
            }
        }

        /// <summary>
        /// Routes Back, Return and Escape to their handlers. base.OnKeyDown is called afterwards
        /// every time, even when a handler marked the event handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch(e.Key)
            {
                case Key.Back:
                    HandleBackKeyDown(e);
                    break;
                case Key.Return:
                    HandleEnterKeyDown(e);
                    break;
                case Key.Escape:
                    HandleEscapeKeyDown(e);
                    break;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Ignored when any modifier key is held, or when there is no module or sub-module, and
        /// then the event stays unhandled. An active DistanceMeasureTool is reset instead of
        /// cancelled. Otherwise the current tool is cancelled with true. Either way the event is
        /// marked handled.
        /// </summary>
        private void HandleEscapeKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            var dataContextModule = DataContext as IMapModule;
            if (dataContextModule == null)
            {
                return;
            }

            var currentModule = dataContextModule.CurrentModule;
            if (currentModule == null)
            {
                return;
            }

            if (currentModule.PVMapEngine.ActiveTool is DistanceMeasureTool distanceMeasureTool)
            {
                distanceMeasureTool.ResetCommand.Execute(null);
                e.Handled = true;
                return;
            }

            currentModule.CancelTool(true);
            e.Handled = true;
        }

        /// <summary>
        /// Undoes the last action only when the sub-module allows it. Otherwise the key stays
        /// unhandled and continues as a normal Back press.
        /// </summary>
        private void HandleBackKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            var dataContextModule = DataContext as IMapModule;
            if (dataContextModule == null)
            {
                return;
            }

            var currentModule = dataContextModule.CurrentModule;
            if (currentModule == null)
            {
                return;
            }

            if (!currentModule.CanCancelLastAction())
            {
                return;
            }

            currentModule.CancelLastAction();
            e.Handled = true;
        }

        /// <summary>
        /// Validates the current tool only when CanValidateTool allows it. A blocked Enter stays
        /// unhandled, so OnKeyUp can still act on the overlap popup.
        /// </summary>
        private void HandleEnterKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            var dataContextModule = DataContext as IMapModule;
            if (dataContextModule == null)
            {
                return;
            }

            var currentModule = dataContextModule.CurrentModule;
            if (currentModule == null)
            {
                return;
            }

            if (!currentModule.CanValidateTool())
            {
                return;
            }

            currentModule.ValidateTool();
            e.Handled = true;
        }
        #endregion

    }
}

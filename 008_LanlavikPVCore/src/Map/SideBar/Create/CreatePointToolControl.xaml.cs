/*
 * Keeps a coordinate entry box in step with the position of the map engine's active point tool,
 * and lets the user move that point by typing coordinates. While the control is loaded, a private
 * dependency property is bound to the tool's point position through the DataContext, and its
 * change callback copies each new position into xInputCoordinates. The Positionate click goes the
 * other way: it validates the typed coordinate and writes it onto the tool's point.
 */
using Lanlavik.Windows;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.SidebarControl;
using Lanlavik.PV.Core.Map.UIMapForm;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    /// <summary>
    /// Interaction logic for CreatePointToolControl.xaml
    /// </summary>
    public partial class CreatePointToolControl : UIControl
    {
        #region Constructor

        /// <summary>
        /// Constructor by default
        /// </summary>
        public CreatePointToolControl()
        {
            InitializeComponent();

            // The binding is set on Loaded and removed on Unloaded, so it exists only while the
            // control is in the visual tree, and each load builds a new binding.
            Loaded += CreatePointToolControl_Loaded;
            Unloaded += CreatePointToolControl_Unloaded;
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// DependencyProperty for ToolPosition
        /// </summary>
        private static readonly DependencyProperty ToolPositionProperty = DependencyProperty.Register(
            "ToolPosition",
            typeof(Point2d),
            typeof(CreatePointToolControl),
            new PropertyMetadata(new Point2d(0, 0),
                (o, e) => ((CreatePointToolControl)o).ToolPositionChanged()));

        private void CreatePointToolControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing drops the bound value, so ToolPosition falls back to its (0, 0) default,
            // which can fire the change callback and reset the entry box.
            BindingOperations.ClearBinding(this, ToolPositionProperty);
        }

        private void CreatePointToolControl_Loaded(object sender, RoutedEventArgs e)
        {
            // No Source is set, so the path resolves against the DataContext, which must expose
            // PVMapEngine, as the PVMapEngine property below expects of an IMapModule.
            var binding = new Binding("PVMapEngine.ActiveTool.Point.Position");
            BindingOperations.SetBinding(this, ToolPositionProperty, binding);
        }

        private Point2d ToolPosition
        {
            get { return (Point2d) GetValue(ToolPositionProperty); }
        }

        #endregion

        private void ToolPositionChanged()
        {
            xInputCoordinates.Coordinate = ToolPosition;
        }

        private PVMapEngine PVMapEngine
        {
            // The as cast yields null when DataContext is not an IMapModule, so this getter then
            // throws NullReferenceException.
            get { return (this.DataContext as IMapModule).PVMapEngine; }
        }

        private void Positionate_Click(object sender, RoutedEventArgs e)
        {
            if (!xInputCoordinates.CoordinateIsValid())
            {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.CoordinatesNotValid"), MessageBoxButton.OK);
                return;
            }

            // Invalid input has already returned above; the cast requires the active tool to be a
            // CreatePointTool and throws InvalidCastException otherwise.
            var pointTool = (CreatePointTool) this.PVMapEngine.ActiveTool;
            pointTool.Point.Position = xInputCoordinates.Coordinate;
            pointTool.EnsureIsVisible();
        }
    }
}

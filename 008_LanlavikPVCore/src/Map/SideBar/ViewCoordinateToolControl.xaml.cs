/*
 * Shows the active map tool's position in a coordinate input and lets the user move the tool to a
 * typed coordinate. On Loaded a binding feeds PVMapEngine.ActiveTool.Tool.Position from the
 * DataContext into ToolPosition, whose change callback copies it into the input; on Unloaded the
 * binding is removed. The Positionate button checks the input before passing it to the active
 * tool.
 */
using System.Windows;
using System.Windows.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Map.SideBar
{
    /// <summary>
    /// Interaction logic for ViewCoordinateToolControl.xaml
    /// </summary>
    public partial class ViewCoordinateToolControl
    {
        /// <summary>
        /// Defaults to the origin (0, 0); the callback runs only when the bound position differs
        /// from the current value.
        /// </summary>
        private static readonly DependencyProperty ToolPositionProperty = DependencyProperty.Register("ToolPosition", typeof(Point2d), typeof(ViewCoordinateToolControl), new PropertyMetadata(new Point2d(0, 0), (o, e) => ((ViewCoordinateToolControl)o).ToolPositionChanged()));
        
        public ViewCoordinateToolControl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ViewCoordinateToolControl_Loaded);
            this.Unloaded += new RoutedEventHandler(ViewCoordinateToolControl_Unloaded);
        }

        private void ViewCoordinateToolControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Dispose
            BindingOperations.ClearBinding(this, ToolPositionProperty);
        }

        private void ViewCoordinateToolControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup
            BindingOperations.SetBinding(this, ToolPositionProperty, new System.Windows.Data.Binding("PVMapEngine.ActiveTool.Tool.Position"));
        }

        private Point2d ToolPosition { get { return (Point2d)GetValue(ToolPositionProperty); } }

        private void ToolPositionChanged()
        {
            xInputCoordinates.Coordinate = ToolPosition;
        }

        private PVMapEngine PVMapEngine { get { return (this.DataContext as IMapModule).PVMapEngine; } }

        /// <summary>
        /// Relies on the DataContext being an IMapModule whose active tool is a ViewCoordinateTool;
        /// the typed coordinate reaches that tool's SetPosition only after it passes validation.
        /// </summary>
        private void Positionate_Click(object sender, RoutedEventArgs e)
        {
            // An invalid entry shows a warning and leaves the tool untouched.
            if (xInputCoordinates.CoordinateIsValid() == false)
            {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.CoordinatesNotValid"), MessageBoxButton.OK);
                return;
            }

            ((ViewCoordinateTool)PVMapEngine.ActiveTool).SetPosition(xInputCoordinates.Coordinate);
        }
    }
}

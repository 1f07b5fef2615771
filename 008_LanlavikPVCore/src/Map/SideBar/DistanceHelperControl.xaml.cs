/*
 * Keeps the side-bar entry for the distance helper in step with the current module's distance
 * tool. Two private dependency properties mirror the tool's Visible flag and its setup command's
 * CanExecute, and every change to either runs Update, which sets the entry's title, enabled and
 * accented state and whether the distance panel shows. The bindings exist only while the control
 * is loaded: they are created on Loaded against the DataContext and cleared on Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Map.SideBar
{
    /// <summary>
    /// Interaction logic for DistanceHelperControl.xaml
    /// </summary>
    public partial class DistanceHelperControl
    {
        /// <summary>
        /// Registered with BindsTwoWayByDefault, but the binding made on Loaded is explicitly
        /// OneWay, so the control only reads the tool state.
        /// </summary>
        private static readonly DependencyProperty ToolVisibleProperty = DependencyProperty.Register("ToolVisible", typeof(Boolean), typeof(DistanceHelperControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (o, e) => (o as DistanceHelperControl).OnToolVisibleChanged()));
        private bool ToolVisible { get { return (Boolean)GetValue(ToolVisibleProperty); } set { SetValue(ToolVisibleProperty, (Boolean)value); } }
        private void OnToolVisibleChanged() { Update(); }

        private static readonly DependencyProperty ToolCanExecuteProperty = DependencyProperty.Register("ToolCanExecute", typeof(Boolean), typeof(DistanceHelperControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (o, e) => (o as DistanceHelperControl).OnToolCanExecuteChanged()));
        private bool ToolCanExecute { get { return (Boolean)GetValue(ToolCanExecuteProperty); } set { SetValue(ToolCanExecuteProperty, (Boolean)value); } }
        private void OnToolCanExecuteChanged() { Update(); }

        public DistanceHelperControl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(DistanceHelperControl_Loaded);
            this.Unloaded += new RoutedEventHandler(DistanceHelperControl_Unloaded);
        }

        private void DistanceHelperControl_Unloaded(object sender, RoutedEventArgs e)
        {
            BindingOperations.ClearBinding(this, ToolVisibleProperty);
            BindingOperations.ClearBinding(this, ToolCanExecuteProperty);
        }

        private void DistanceHelperControl_Loaded(object sender, RoutedEventArgs e)
        {
            BindingOperations.SetBinding(this, ToolVisibleProperty, new System.Windows.Data.Binding("CurrentModule.ToolManager.DistanceHelper.Visible")
            {
                Mode = System.Windows.Data.BindingMode.OneWay,
            });

            BindingOperations.SetBinding(this, ToolCanExecuteProperty, new System.Windows.Data.Binding("CurrentModule.ToolManager.DistanceHelper.SetupCommand.CanExecute")
            {
                Mode = System.Windows.Data.BindingMode.OneWay,
            });

            // Change callbacks fire only when a value differs from the default false, so this call
            // is needed to draw the initial state when both bound values are false.
            Update();
        }

        private void Update()
        {
            // Example: Visible true and CanExecute false gives the deactivate title; any other
            // combination, including both false, gives the activate title.
            String titleKey = (ToolVisible == true) && (ToolCanExecute == false) ? "Core.Map.SideBar.SideBar.DeactivateAddPointHelper" : "Core.Map.SideBar.SideBar.ActivateAddPointHelper";
            xInfo.Title = ApplicationResources.Instance.GetString(titleKey);

            // The entry is disabled and not accented only when both flags are false.
            xInfo.IsEnabled = xInfo.IsAccentuate = ToolVisible || ToolCanExecute;
            xDistance.Visibility = ToolVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/*
 * A sidebar toggle and menu for showing map vertices. The toggle's checked state mirrors the
 * stored IsPointVisible value when the control loads, and again whenever the map module in
 * DataContext raises UpdateMapSettings. That subscription is made on Loaded and removed on
 * Unloaded. Each click handler loads a new InputMapSettingsModule, changes MapUserSettings between
 * BeginEdit and EndEdit, then saves with SaveExecutedDefault.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputMapSettings;
using Lanlavik.Windows;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Control;

namespace Lanlavik.PV.Core.Map.SideBar.Display
{
    public partial class VerticesButton : UIControl
    {
        /// <summary>
        /// Kept so Unloaded can detach the same handler that Loaded attached.
        /// </summary>
        private IMapModule _module;

        public VerticesButton()
        {
            InitializeComponent();
            Loaded += VerticesButton_Loaded;
            Unloaded += VerticesButton_Unloaded;
        }

        private void VerticesButton_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_module != null)
            {
                _module.UpdateMapSettings -= VerticesButton_UpdateMapSettings;
                // Clearing the field means a later Unloaded skips the detach, and the next Loaded
                // subscribes again.
                _module = null;
            }
        }

        private void VerticesButton_Loaded(object sender, RoutedEventArgs e)
        {
            // IsPointVisible is numeric, so any nonzero value counts as visible.
            xVerticesButton.IsChecked = MapSettings.MapUserSettings.IsPointVisible != 0;

            if (DataContext != null)
            {
                _module = DataContext as IMapModule;
                (DataContext as IMapModule).UpdateMapSettings += VerticesButton_UpdateMapSettings;
            }
        }

        private void VerticesButton_UpdateMapSettings(object sender, InputMapSettingsNotifierEventArgs e)
        {
            xVerticesButton.IsChecked = e.Settings.MapUserSettings.IsPointVisible != 0;
        }

        public MapSettings MapSettings
        {
            // Read through SettingsManager on every access rather than stored in the control.
            get { return SettingsManager.GetSettings<MapSettings>(); }
        }

        private void ActiveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var module = new InputMapSettingsModule();
            module.LoadData();

            // The edit is bracketed by BeginEdit and EndEdit before the module's manager saves it.
            module.CurrentItem.MapUserSettings.BeginEdit();
            module.CurrentItem.MapUserSettings.DisplayVertices = IC.Core.DisplayVertices.Activ;
            module.CurrentItem.MapUserSettings.EndEdit();

            module.Manager.SaveExecutedDefault(this);
        }

        private void AllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var module = new InputMapSettingsModule();
            module.LoadData();
            module.CurrentItem.MapUserSettings.BeginEdit();
            module.CurrentItem.MapUserSettings.DisplayVertices = IC.Core.DisplayVertices.Real;
            module.CurrentItem.MapUserSettings.EndEdit();

            module.Manager.SaveExecutedDefault(this);
        }

        private void VerticesButton_Click(object sender, RoutedEventArgs e)
        {
            // A save happens only when the stored state differs from the toggle's new state. For
            // example, a stored 1 with the toggle now unchecked gives true != false, so false is
            // written and saved.
            if ((MapSettings.MapUserSettings.IsPointVisible != 0) != xVerticesButton.IsChecked)
            {
                var module = new InputMapSettingsModule();
                module.LoadData();
                module.CurrentItem.MapUserSettings.BeginEdit();
                module.CurrentItem.MapUserSettings.IsPointVisibleBool = xVerticesButton.IsChecked;
                module.CurrentItem.MapUserSettings.EndEdit();
                module.Manager.SaveExecutedDefault(this);
            }
        }

        /// <summary>
        /// The menu item is checked when the stored PointKind is Active.
        /// </summary>
        private void PVRibbonActivElementsMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as PVRibbonMenuItem).IsChecked = MapSettings.MapUserSettings.PointKind == Common.Map.DisplayPointKind.Active;
        }

        private void PVRibbonAllElementsMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as PVRibbonMenuItem).IsChecked = MapSettings.MapUserSettings.PointKind == Common.Map.DisplayPointKind.All;
        }        
    }
}

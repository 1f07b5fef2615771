/*
 * Code-behind for the equipment detail control. On load it caches the InputEquipmentModule from
 * the parent ContentPresenter's DataContext, and the tab handlers fall back to the module of the
 * DataContext's IListView while that cache is still null. Selecting the maintenance tab recomputes
 * maintenance, and leaving the repartition tab is cancelled when CheckTotalRepartition returns
 * false. Double-clicking a maintenance grid row passes that row's view to UpdateMaintenance.
 */
#region using directives

using System.Windows;
using System.Windows.Input;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Core.Equipment.InputEquipment;
using Lanlavik.Windows.Controls;
using System.Windows.Controls;

#endregion using directives


namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Interaction logic for InputEquipmentDetailControl.xaml
    /// </summary>
    public partial class InputEquipmentDetailControl : UIControl
    {
        /// <summary>
        /// Cached module shared by the tab handlers; it may still be null when a tab event arrives
        /// before Loaded.
        /// </summary>
        public InputEquipmentModule Module
        {
            get;
            set;
        }

        public InputEquipmentDetailControl()
        {
            InitializeComponent();

            // These handlers are attached after InitializeComponent, since xMaintenance and
            // xtabControl only exist once the XAML has been loaded.
            Loaded += InputEquipmentDetailControl_Loaded;
            xMaintenance.MouseDoubleClick += XMaintenance_MouseDoubleClick;
            xtabControl.SelectionChanging += XtabControl_SelectionChanging;
            xtabControl.SelectionChanged += XtabControl_SelectionChanged;
        }

        void XtabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, so this guard keeps the [0] index
            // below from failing.
            if (e.AddedItems.Count == 0)
                return;

            // Only the maintenance tab reacts, and maintenance is recomputed every time that tab
            // becomes selected, not just the first time.
            if (e.AddedItems[0] is ExtendedTabItem && ((ExtendedTabItem)e.AddedItems[0]).Name == "xMaintenanceTabItem")
            {
                if (this.Module == null)
                    this.Module = (this.DataContext as IListView).Module as InputEquipmentModule;
                this.Module.ComputeMaintenance();
            }

        }

        private void InputEquipmentDetailControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Module = (this.VisualParent as System.Windows.Controls.ContentPresenter).DataContext as InputEquipmentModule;
        }

        private void XtabControl_SelectionChanging(object sender, SelectionChangingEventArgs e)
        {
            // SelectionChanging runs before the switch, so CurrentTabItem is the tab being left;
            // setting Cancel to true keeps the user on repartition.
            if (e.CurrentTabItem == xRepartitionTabItem)
            {
                if (this.Module == null)
                    this.Module = (this.DataContext as IListView).Module as InputEquipmentModule;
                e.Cancel = !Module.CheckTotalRepartition();
            }
        }

        /// <summary>
        /// On MouseDoubleClick on a maintenance row, open the maintenance
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void XMaintenance_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is CommentBox) return; // Select comment content on double click, do not open equipment

            // Finds the DataGridRow for the clicked element; when none is found, or the row holds
            // another item type, nothing happens.
            Microsoft.Windows.Controls.DataGridRow row = VisualHelper.SearchInVisualTree<Microsoft.Windows.Controls.DataGridRow>(e.OriginalSource);
            if (row != null && row.Item is EquipmentMaintenanceView)
            {
                // This handler reads the module from the DataContext rather than the cached
                // Module, and does no update while no equipment item is current.
                InputEquipmentModule module = (this.DataContext as IListView).Module as InputEquipmentModule;
                if (module != null && module.CurrentItems.CurrentItem != null)
                    module.UpdateMaintenance(row.Item as EquipmentMaintenanceView);
            }
        }
    }
}

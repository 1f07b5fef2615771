/*
 * Hosts the inventory module, which loads supply entries at the distribution-and-inventory detail
 * level. The constructor starts a stopwatch, creates the module, and hooks item-list changes,
 * closing and the first load, where the stopwatch is stopped under a tracking key. When the item
 * list becomes empty, the detail control's tab selection is forced to the first tab, and the next
 * list change puts back the earlier tab.
 */
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;

namespace Lanlavik.PV.Core.Economic.Supply.Inventory
{
    /// <summary>
    /// Interaction logic for InputSupplyInventoryForm
    /// </summary>
    public partial class InputSupplyInventoryForm : UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// True while the first tab is forced because the item list emptied; the next collection
        /// change clears it.
        /// </summary>
        private bool _change;

        #region Constructor

        /// <summary>
        /// Override LoadData method
        /// </summary>
        protected override bool LoadData()
        {
            return Module.LoadData(Common.Economic.Supply.SupplyEntryInfoLevel.DistributionAndInventoryDetail);
        }

        /// <summary>
        /// Override Min Height
        /// </summary>
        protected override double MasterMinHeight
        {
            get { return 100; }
        }

        /// <summary>
        /// Initialize module
        /// </summary>
        private void InitializeModule()
        {
            Module = new InputSupplyInventoryModule();
        }

        public InputSupplyInventoryModule Module
        {
            get
            {
                return (InputSupplyInventoryModule)InternalModule;
            }

            set
            {
                // Both base references are set, so the PV module and the generic module are the
                // same object.
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputSupplyInventoryForm"/> class.
        /// </summary>
        public InputSupplyInventoryForm()
        {
            _stopWatch = Stopwatch.StartNew(); 
            InitializeComponent();
            InitializeModule();
            // InitializeModule must run first, otherwise Module is null when subscribing here.
            Module.CurrentItems.CollectionChanged += CurrentItems_CollectionChanged;
            base.Closing += InputSupplyInventoryForm_Closing;
            Loaded += InputSupplyInventoryForm_Loaded;
        }
        #endregion

        #region Track

        private void InputSupplyInventoryForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means opening is tracked only once, even if Loaded fires again.
            Loaded -= InputSupplyInventoryForm_Loaded;
            TrackOpening();
        }

        private void TrackOpening()
        {
            StopStopwatch("Stocks_Ouvrir_inventaire");
        }
        #endregion

        #region Events

        /// <summary>
        /// When closing the form, changes are cancelled
        /// in the case of a navigation between two forms. In this case, the lists are not saved
        /// </summary>
        private void InputSupplyInventoryForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Pending edits are cancelled only when the module is not in modifying mode.
            if (!InternalPVModule.IsModifying)
            {
                InternalPVModule.CancelEdit();
            }
        }
        /// <summary>
        /// Overwritten before it is ever read, because a restore only follows the branch that
        /// stores the current tab.
        /// </summary>
        private int _oldIndex = 1;
        private void CurrentItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With tab 2 selected, the list dropping to 0 items stores 2 and selects tab 0; any
            // following change, even one that leaves the list empty, restores tab 2.
            if (Module.CurrentItems.Count == 0 && !_change && xInputSupplyInventoryDetailControl.xInputSupplyInventoryExtendedTabControl.SelectedIndex != -1)
            {
                _change = true;
                _oldIndex= xInputSupplyInventoryDetailControl.xInputSupplyInventoryExtendedTabControl.SelectedIndex;
                xInputSupplyInventoryDetailControl.xInputSupplyInventoryExtendedTabControl.SelectedIndex = 0;

            }
            else if (_change)
            {
                _change = false;
                xInputSupplyInventoryDetailControl.xInputSupplyInventoryExtendedTabControl.SelectedIndex = _oldIndex;

            }
        }

        #endregion
    }
}

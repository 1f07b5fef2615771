/*
 * Supply selection form for printing. Its command opens a multi-select supply lookup preset with
 * the module's current selection. When the chosen keys differ from the previous ones, it stores
 * them on SelectedSupplyModule and reloads the module's data. While the lookup is shown, a
 * temporary Initialize handler fills the lookup filter from the module's stock-price filter and
 * action settings.
 */
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace Lanlavik.PV.Core.Printing
{
    public partial class SelectedSupplyForm : UIForm
    {
        #region Fields
        private DelegateCommand _showSelectionLookupCommand;
        #endregion Fields

        #region Properties
        public SelectedSupplyModule Module
        {
            get { return (SelectedSupplyModule)InternalModule; }
            set { InternalModule = value; }
        }

        public DelegateCommand ShowSelectionLookupCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                if (_showSelectionLookupCommand == null)
                {
                    _showSelectionLookupCommand = new DelegateCommand("ShowSelectionLookupCommand", typeof(SelectedSupplyForm), ShowSelectionLookupCommand_Execute);
                }
                return _showSelectionLookupCommand;
            }
        }
        #endregion Properties

        #region constructors

        public SelectedSupplyForm() : base()
        {
            InitializeComponent();
            Module = new SelectedSupplyModule();
        }

        #endregion constructors

        #region private methods
        /// <summary>
        /// Execution de la comande ShowLookup
        /// </summary>
        private void ShowSelectionLookupCommand_Execute(object parameter)
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper(Module);
            lookupHelper.KindId = "LookupSupplyModal";
            lookupHelper.IsMultiSelection = true;
            lookupHelper.SelectedKeys = Module.SelectedIds;
            // The handler is attached only around Show and detached right after, so this preset
            // applies to this lookup only and the handler is not left attached.
            LookupSupplyModule.LookupEvents[lookupHelper].Initialize += SelectedSupplyForm_Initialize;
            lookupHelper.Show();
            LookupSupplyModule.LookupEvents[lookupHelper].Initialize -= SelectedSupplyForm_Initialize;
            // The comparison is order-sensitive, so the same ids in another order count as a
            // change and trigger LoadData. The cast throws if SelectedKeys is not a List<Guid>.
            if (!Module.SelectedIds.SequenceEqual<Guid>((List<Guid>)lookupHelper.SelectedKeys))
            {
                Module.SelectedIds = (List<Guid>)lookupHelper.SelectedKeys;
                Module.LoadData();
            }
        }

        private void SelectedSupplyForm_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<Common.Supply.LookupSupplyFilter> e)
        {            
                // The offered and the displayed categories are set to the same four-category
                // combination.
                e.Params.SupplyCategories = SupplyCategories.Phytosanitary | SupplyCategories.Fertilizer | SupplyCategories.Seed | SupplyCategories.Pill;
                e.Params.SupplyCategoriesToDisplay = SupplyCategories.Phytosanitary | SupplyCategories.Fertilizer | SupplyCategories.Seed | SupplyCategories.Pill;
                e.Params.MustAddTextToWaterSupplies = true;
                // The harvest year and farm groups are taken from the stock-price filter only when
                // the module has one; otherwise they are left as the event supplied them.
                if (Module.StockPriceSupplyFilter != null)
                {
                    e.Params.CurrentHarvestYearId = Module.StockPriceSupplyFilter.DefaultFilterSettings.HarvestYearId;
                    e.Params.FarmGroupIds = Module.StockPriceSupplyFilter.DefaultFilterSettings.FarmGroupIds.ToList();
                }
                e.Params.IsStockDisplayed = false;
                e.Params.LoadingLevel = LoadingLevel.CodeLibelleUniteCategorie;
                e.Params.DataKinds = DataKinds.Edited;
                e.Params.AllowDisplayUnapprovedPhytos = false;
                e.Params.ActionDate = DateTime.Now;
                // Unapproved phytos are displayed only when the user setting equals exactly 1;
                // AllowDisplayUnapprovedPhytos stays false either way.
                if(Module.ActionSettings.ActionUserSettings.IsUnlicensedPhytoShowed == 1)
                {
                    e.Params.DisplayUnapprovedPhytos = true;
                }
                else
                {
                    e.Params.DisplayUnapprovedPhytos = false;
                }

                if (Module.StockPriceSupplyFilter != null)
                {
                    // The first farm group id becomes the single FarmGroupId, alongside the full
                    // list set earlier.
                    e.Params.FarmGroupId = Module.StockPriceSupplyFilter.DefaultFilterSettings.FarmGroupIds[0];
                }
            
        }
        #endregion private methods
    }
}

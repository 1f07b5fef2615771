/*
 * Lets the user pick a target harvest year and moves a set of supply entries into it. LoadData
 * queries the harvest year lookup without the entries' current year and preselects the year just
 * before or after it. The lookup's Initialize handler applies the same exclusion when the picker
 * opens. When the manager's save runs, the handler asks the service whether supply invoices
 * already exist in the target year, asks the user to confirm if so, and then calls the transfer
 * service. Only the first entry's year is ever consulted.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Module de transfert des entrées d'approvisionnement vers un autre exercice
    /// </summary>
    public class TransferSupplyEntriesModule : UIItemModule<SupplyEntry, SupplyEntryView>
    {
        #region Attributes

        private SupplyEntryCollection _supplyEntries;

        #endregion

        #region Init

        public TransferSupplyEntriesModule()
        {
            InitLookupEvents();
            // Subscribed in the constructor, so the transfer runs whenever the manager's save
            // command executes.
            Manager.SaveExecuted += new System.EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
        }

        #endregion

        #region Properties
        /// <summary>
        /// SupplyEntries
        /// </summary>
        public SupplyEntryCollection SupplyEntries
        {
            get
            {
                return _supplyEntries;
            }
            set
            {
                _supplyEntries = value;
            }
        }

        /// <summary>
        /// Module parent
        /// </summary>
        public InputSupplyEntryModule OwnerModule { get; set; }
        #endregion

        #region Events

        private void InitLookupEvents()
        {
            // Hooks the Initialize event registered for the HarvestYearId field, so this module
            // can adjust the lookup filter before the harvest year list is built.
            LookupHarvestYearModule.LookupEvents[SupplyEntryDescriptionView.HarvestYearIdProperty].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupHarvestYearFilter>>(TransferSupplyEntriesModule_Initialize);
        }

        void TransferSupplyEntriesModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
        {
            // Unlike LoadData, this path tolerates a null or empty collection and a missing
            // description; in that case no year is excluded.
            if (!SupplyEntries.IsNullOrEmpty() && SupplyEntries[0].SupplyEntryDescription != null)
            {
                e.Params.DiscardOneHarvestYear = true;
                e.Params.HarvestYearIdToDiscard = SupplyEntries[0].SupplyEntryDescription.HarvestYearId;
            }
            else
            {
                e.Params.DiscardOneHarvestYear = false;
            }
        }

        #endregion

        #region Métodes

 
        public void LoadData()
        {
            BusinessResult businessResult;
            IEnumerable<LookupHarvestYear> harvestYears;

            LookupHarvestYearFilter filter = new LookupHarvestYearFilter();
            filter.LoadingLevel = PV.Common.LoadingLevel.LoadAllProperties;
            
            //empêche de pouvoir transférer au même exercice que l'exercice courant
            if (SupplyEntries.Any())
            {
                filter.DiscardOneHarvestYear = true;
                filter.HarvestYearIdToDiscard = SupplyEntries[0].SupplyEntryDescription.HarvestYearId;
            }
            else
            {
                filter.DiscardOneHarvestYear = false;
            }

            // Requires at least one entry with a description. The first entry's HarvestYearId is
            // resolved to its lookup record to get the numeric YearId used for the default.
            LookupHarvestYear currentHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(SupplyEntries[0].SupplyEntryDescription.HarvestYearId);
            harvestYears = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntities(filter, out businessResult);
            CheckBusinessResult(businessResult);

            CurrentEntity = new SupplyEntry();
            CurrentEntity.SupplyEntryDescription = new SupplyEntryDescription();
            // Example: with a current YearId of 5, year 4 is preferred, then 6; if neither is in
            // the filtered list, the result is Guid.Empty.
            Guid defaultHarvestYearId = ComputeDefaultHarvestYearId(harvestYears, currentHarvestYear.YearId);
            // Edit mode is opened on the item and its description only when a default was found;
            // with Guid.Empty the field is assigned without BeginEdit.
            if (!defaultHarvestYearId.IsNullOrEmpty())
            {
                this.CurrentItem.BeginEdit();
                this.CurrentItem.SupplyEntryDescription.BeginEdit();
            }
            this.CurrentItem.SupplyEntryDescription.HarvestYearId = defaultHarvestYearId;
        }

        /// <summary>
        /// The int parameter is compared with YearId, not with the Guid Id; if several years share
        /// that YearId, First() takes the earliest one in the list.
        /// </summary>
        private Guid ComputeDefaultHarvestYearId(IEnumerable<LookupHarvestYear> harvestYears, int currentHarvestYearId)
        {
            Guid result = Guid.Empty;
            //on cherche en premier lieu l'exercice précédent à celui courant
            IEnumerable<LookupHarvestYear> filteredHarvestYear = harvestYears.Where(harvestYear => harvestYear.YearId == currentHarvestYearId - 1);
            if (filteredHarvestYear.Any())
            {
                result = filteredHarvestYear.First().Id;
            }
            else
            {
                //sinon on cherche l'exercice suivant à courant
                filteredHarvestYear = harvestYears.Where(harvestYear => harvestYear.YearId == currentHarvestYearId + 1);
                if (filteredHarvestYear.Any())
                {
                    result = filteredHarvestYear.First().Id;
                }
            }
            return result;
        }
        #endregion

        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult;
            Guid selectedHarvestyear = CurrentEntity.SupplyEntryDescription.HarvestYearId;

            // With no target year selected, nothing is done and e.Success keeps its incoming
            // value.
            if (!selectedHarvestyear.IsNullOrEmpty())
            {
                BusinessResult<bool> checkSupplyInvoiceResult = ServiceProviderHelper<IInputSupplyEntryService>.Instance.CheckSupplyInvoiceAlreadyExists(SupplyEntries, selectedHarvestyear);
                CheckBusinessResult(checkSupplyInvoiceResult);
                // The confirmation appears only when invoices already exist. Cancel marks the save
                // successful without transferring anything, and any other answer falls through to
                // the transfer.
                if (checkSupplyInvoiceResult.Value && DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Economic.Supply.Message.AlreadyExistsWarning")) == System.Windows.MessageBoxResult.Cancel)
                {
                    e.Success = true;
                }
                else
                {
                    // StartChrono on the owner module runs just before the service call, and
                    // e.Success then mirrors the transfer's IsSuccess.
                    OwnerModule.StartChrono();
                    businessResult = ServiceProviderHelper<IInputSupplyEntryService>.Instance.TransferToAnotherHarvestYear(SupplyEntries, selectedHarvestyear);
                    CheckBusinessResult(businessResult);
                    e.Success = businessResult.IsSuccess;
                }
            }
        }
    }


}

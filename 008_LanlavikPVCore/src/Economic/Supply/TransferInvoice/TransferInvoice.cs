/*
 * Moves a set of transfer invoices to another harvest year and deletes transfer invoices.
 * MoveToTransferInvoiceForm creates its MoveToTransferInvoiceModule, hands it the invoices and
 * then loads data, in that order, because LoadData reads Invoices. LoadData builds a new
 * TransferInvoice as the edited item, copies farms and date from the first invoice and proposes
 * the harvest year right before, or else right after, that invoice's year; the harvest-year lookup
 * leaves out the invoice's own year. Saving sends all invoices and the chosen year to the invoice
 * service in one call and refreshes stock data on success. TransferInvoiceDeleteManager deletes
 * invoices by id through the same service and names them with the view's DeleteLabel.
 */
#region Sources

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

#endregion

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    /// <summary>
    /// Interaction logic for MoveToTransferInvoiceForm.xaml
    /// </summary>
    public partial class MoveToTransferInvoiceForm : Lanlavik.Progiciel.Windows.UIForm
    {
        /// <summary>
        /// The Module property casts InternalModule, so it must not be used before this runs.
        /// </summary>
        private void InitializeModule()
        {
            InternalModule = Lanlavik.Windows.Data.UIModuleFactory.CreateModule<MoveToTransferInvoiceModule>();
        }

        public MoveToTransferInvoiceModule Module
        {
            get
            {
                return (MoveToTransferInvoiceModule)InternalModule;
            }
        }

        public MoveToTransferInvoiceForm(List<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice> invoices)
        {
            this.InitializeComponent();
            // InitializeModule must come before the next line, which goes through Module.
            InitializeModule();

            Module.Invoices = invoices;
            LoadData();
        }

        private void LoadData()
        {
            Module.LoadData();
        }
    }

    public class MoveToTransferInvoiceModule : Lanlavik.Windows.Data.UIItemModule<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice.TransferInvoiceView>
    {
        #region fields
        private List<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice> _invoices;
        public List<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice> Invoices
        {
            get
            {
                return _invoices;
            }
            set
            {
                _invoices = value;
            }
        }
        #endregion

        static MoveToTransferInvoiceModule()
        {
        }

        public MoveToTransferInvoiceModule()
        {
            InitLookupEvents();
            // Subscribed once per module; the handler below does the actual move, reading the
            // harvest year from the edited item.
            Manager.SaveExecuted += Manager_SaveExecuted;
        }

        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            //appel au service métier
            BusinessResult businessResult;
            Guid harvestId = CurrentEntity.HarvestYearId;
            // With no harvest year chosen the handler returns without calling the service and
            // without setting e.Success.
            if (!GuidHelper.IsNullOrEmpty(harvestId))
            {
                // All invoices go to the service in one call with the chosen harvest year.
                businessResult = ServiceProviderHelper<IInputTransferInvoiceService>.Instance.MoveToAnotherHarvestYear(Invoices,harvestId);
                CheckBusinessResult(businessResult);
                // Save success follows the service result.
                e.Success = businessResult.IsSuccess;
                //gestion des services métier
                if (e.Success)
                {
                    // Stock data is updated only after a successful move, with the same invoice
                    // list and the module's context.
                    UpdateStockUIHelper.AddedTransferInvoices(Invoices, this.Context);
                }
            }
        }


        /// <summary>
        /// insertion des events liés aux lookups.
        /// </summary>
        private void InitLookupEvents()
        {
            // The handler runs when the harvest-year lookup bound to HarvestYearIdProperty is
            // initialized and fills its filter.
            LookupHarvestYearModule.LookupEvents[InputTransferInvoice.TransferInvoiceView.HarvestYearIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupHarvestYearFilter>>(MoveToTransferInvoiceModule_Initialize);
        }

        private void MoveToTransferInvoiceModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
        {

            // Applies the same rule as the filter in LoadData: leave out the harvest year of the
            // first invoice so it cannot be chosen as the target.
            if (Invoices != null && Invoices.Any())
            {
                e.Params.DiscardOneHarvestYear = true;
                e.Params.HarvestYearIdToDiscard = Invoices[0].HarvestYearId;
            }
            else
            {
                e.Params.DiscardOneHarvestYear = false;
            }
        }

        public void LoadData()
        {
            BusinessResult br;
            IEnumerable<LookupHarvestYear> harvestYears;
            LookupHarvestYear harvest;
            Guid harvestIdToMove;

            LookupHarvestYearFilter filter = new LookupHarvestYearFilter();
            // Minimum loading level for the harvest-year list.
            filter.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Minimum;
            if (Invoices.Any())
            {
                filter.DiscardOneHarvestYear = true;
                filter.HarvestYearIdToDiscard = Invoices[0].HarvestYearId;
            }
            else
            {
                filter.DiscardOneHarvestYear = false;
            }
            // The first invoice's harvest year is read only for its YearId, which is the reference
            // for the default target year.
            harvest=InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(Invoices[0].HarvestYearId);
            // Candidates exclude the first invoice's year when Invoices is not empty, so the
            // default can never equal it.
            harvestYears = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntities(filter, out br);
            CheckBusinessResult(br);

            //entité de création
            CurrentEntity = new Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice();
            harvestIdToMove = ComputeDefaultHarvestYearId(harvestYears, harvest.YearId);
            if (!GuidHelper.IsNullOrEmpty(harvestIdToMove))
            {
                // Editing is started only when a default year was found.
                CurrentItem.BeginEdit();
            }
            // Assigned even when empty, which leaves the lookup without a value.
            CurrentItem.HarvestYearId = harvestIdToMove;
            if (Invoices.Any())
            {
                // DestinationFarmId is set before SourceFarmId, so the source-farm change handler
                // sees it; with no previous source on the new entity, that handler clears it only
                // if the two farms are equal.
                CurrentItem.DestinationFarmId = Invoices[0].DestinationFarmId;
                CurrentItem.SourceFarmId = Invoices[0].SourceFarmId;
                CurrentItem.InvoiceDate =  Invoices[0].InvoiceDate;
            }
        }

        /// <summary>
        /// Example: for YearId 10, the year with YearId 9 is taken if present, otherwise 11,
        /// otherwise Guid.Empty.
        /// </summary>
        private Guid ComputeDefaultHarvestYearId(IEnumerable<LookupHarvestYear> harvestYears, int currentHarvestYearId)
        {
            Guid harvestYearId = Guid.Empty;
            IEnumerable<LookupHarvestYear> lookupYears =
                harvestYears.Where(harvestYear => harvestYear.YearId == currentHarvestYearId - 1);
            if (lookupYears.Any())
            {
                // If several harvest years share the YearId, the first one in the list wins.
                harvestYearId = lookupYears.First().Id;
            }
            else
            {
                lookupYears = harvestYears.Where(harvestYear => harvestYear.YearId == currentHarvestYearId + 1);
                if (lookupYears.Any())
                {
                    harvestYearId = lookupYears.First().Id;
                }
            }

            return harvestYearId;
        }
    }

    public class TransferInvoiceDeleteManager : Lanlavik.PV.Common.EntityDeleteManager<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice.TransferInvoiceView, Guid>
    {

        #region constructors

        public TransferInvoiceDeleteManager(Lanlavik.Windows.Data.UIListModule<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice.TransferInvoiceView> module)
            : base(module)
        {
            // Path under which the base class looks up its delete messages.
            DeleteMessagesPath = "Core.Economic.Supply.TransferInvoice";
        }

        #endregion

        #region methods

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // All selected ids are deleted in a single service call, and its result is handed back
            // to the base class.
            businessResult = Module.InstanceOf<IInputTransferInvoiceService>().Delete(ids);
        }

        protected override string GetName(Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice.TransferInvoiceView view)
        {
            // Label shown for each invoice: its date, plus the source farm name when it can be
            // looked up.
            return view.DeleteLabel;
        }
        #endregion
    }
}

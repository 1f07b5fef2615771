/*
 * Loads, saves and sets defaults for harvest invoices, and fills the parameters of the farm,
 * client and harvest-movement lookups from the current invoice. LoadData asks the invoice service
 * for the kinds allowed by FormKind, sorts them by date, builds view entities and loads them into
 * CurrentEntities. SaveDeleted, SaveModified and SaveAdded each merge their service result into a
 * BusinessResult passed in by the caller. SaveAdded remembers the kind and third of the current
 * item; the next SetDefaultValues event uses them to pre-fill a new invoice and then forgets the
 * third. UpdateStockMovementsVisibility refreshes the movement lists of stock lines whose movement
 * set no longer matches what the lookup returns.
 */
using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.IC.Common.Linq;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public partial class InputHarvestInvoiceModule : PVModule<InputHarvestInvoice.HarvestInvoiceV, InputHarvestInvoice.HarvestInvoiceVView>
    {
        /// <summary>
        /// For each non-Delivery invoice, every stock line is checked against the stock-destination
        /// movement lookup for its harvest, year and farm. If the ids the lookup returns differ
        /// from the line's movement ids, the line is queued to receive the movements of a rebuilt
        /// invoice. All queued lists get missing characteristics in one call and are then assigned
        /// to their lines.
        /// </summary>
        private void UpdateStockMovementsVisibility(IList<HarvestInvoiceVView> invoices)
        {
            var harvestMovementLookupDataProvider = InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description);
            var updatingStocks = new List<Tuple<StockHarvestInvoiceLineView, List<MovementStock>>>();

            foreach (var stockHarvestInvoice in invoices)
            {
                // Delivery invoices are skipped, so only invoices of the stock-based kinds are
                // compared here.
                if (stockHarvestInvoice.Description.HarvestInvoiceKindId != HarvestInvoiceKind.Delivery)
                {
                    // The rebuilt copy is created lazily, at most once per invoice, however many
                    // of its lines differ.
                    HarvestInvoiceV updatingInvoice = null;

                    for (int i = 0; i < stockHarvestInvoice.StockHarvestInvoiceLines.Count; i++)
                    {
                        var stockHarvestInvoiceLine = stockHarvestInvoice.StockHarvestInvoiceLines[i];

                        var filter = new LookupHarvestMovementFilter();

                        filter.HarvestId = stockHarvestInvoiceLine.HarvestId;
                        filter.HarvestYearId = stockHarvestInvoice.Description.HarvestYearId;
                        filter.FarmIds = stockHarvestInvoice.Description.FarmId.Yield().ToList();
                        filter.HarvestDestinationKind = HarvestDestinationKind.Stock;
                        filter.HaveRemainingQuantity = true;
                        // The line's movements with a non-zero quantity are passed as selected
                        // keys. Movements with quantity zero are left out of this set, but they
                        // still count in newMovementIds below.
                        filter.SelectedKeys = new HashSet<Guid>(stockHarvestInvoiceLine.Movements.Where(item => item.Quantity != 0).Select(item => item.MovementId));

                        // Despite the name, this set holds what the lookup returns now, and
                        // newMovementIds holds what the line currently carries.
                        var oldMovementIds = new HashSet<Guid>(harvestMovementLookupDataProvider.GetEntities(filter).Value.Select(item => item.Id));
                        var newMovementIds = new HashSet<Guid>(stockHarvestInvoiceLine.Movements.Select(item => item.MovementId));

                        // SetEquals ignores order and duplicates. For example, if the line has {A,
                        // B} and the lookup returns {A, B, C}, the sets differ and the line is
                        // queued.
                        if (!oldMovementIds.SetEquals(newMovementIds))
                        {
                            if (updatingInvoice == null)
                            {
                                updatingInvoice = CreateHarvestInvoiceV(CreateHarvestInvoice(stockHarvestInvoice.Entity));
                            }

                            // Index i is applied to the rebuilt invoice, so this relies on the
                            // rebuilt invoice having its stock lines in the same order and number
                            // as the view.
                            updatingStocks.Add(Tuple.Create(stockHarvestInvoiceLine, updatingInvoice.StockHarvestInvoiceLines[i].Movements));
                        }
                    }
                }
            }

            // Characteristics are completed before any list is assigned, so each line receives a
            // completed list.
            AddMissingCharacteristics(updatingStocks.SelectMany(item => item.Item2).ToList());            

            foreach (var item in updatingStocks)
            {
                item.Item1.SetValueWithoutEdit(StockHarvestInvoiceLineView.MovementsProperty, item.Item2);
            }
        }

        private void SaveDeleted(Data.BusinessResult br)
        {
            // With nothing deleted, no delete manager is created and br is left unchanged.
            if (DeletedEntities.Count == 0) return;

            Data.BusinessResult brDelete;
            // The delete manager is given this module and the current FormKind, and its result is
            // merged into the caller's result.
            new HarvestInvoiceDeleteManager(this, FormKind).TryDeleteEntities(out brDelete);
            br.Merge(brDelete);
        }

        private void SaveModified(List<HarvestInvoice> items, Data.BusinessResult br)
        {
            // An empty list means no service call and no data-changed notification.
            if (items.Count == 0) return;

            var modifiedHarvestInvoices = new Common.Economic.Harvest.HarvestInvoiceCollection(items);

            br.Merge(ServiceProviderHelper<IInputHarvestInvoiceService>.Instance.Update(modifiedHarvestInvoices));

            // The notification is raised after every non-empty update, whether or not the merged
            // result holds violations.
            Context.InstanceFor<ComponentModel.UINotifier<EventArgs>>(ActionHarvestChangedNotifierDescriptions.HarvestInvoiceDataChangedNotifierDescription).Notify(new EventArgs());
        }

        /// <summary>
        /// Sauvegarde les nouveaux entêtes de factures
        /// </summary>
        /// <param name="items">Les nouveaux entêtes</param>
        private void SaveAdded(List<HarvestInvoice> items, Data.BusinessResult br)
        {
            // An empty list means no service call, no remembered values and no notification.
            if (items.Count == 0) return;

            var added = new Common.Economic.Harvest.HarvestInvoiceCollection(items);
            br.Merge(ServiceProviderHelper<IInputHarvestInvoiceService>.Instance.Add(added));            

            // The current item's kind and third are kept so that the next new invoice starts with
            // them.
            if (CurrentItems.CurrentItem != null)
            {
                _lastKind = CurrentItems.CurrentItem.UpdatingEntity.Description.HarvestInvoiceKindId;
                _lastThirdId = CurrentItems.CurrentItem.UpdatingEntity.Description.ThirdId;
            }

            Context.InstanceFor<ComponentModel.UINotifier<EventArgs>>(ActionHarvestChangedNotifierDescriptions.HarvestInvoiceDataChangedNotifierDescription).Notify(new EventArgs());
        }

        /// <summary>
        /// Appelé lorsqu'un nouvel entête doit être créé
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les arguments de l'évenement</param>
        private void HarvestInvoiceVViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<HarvestInvoiceV, HarvestInvoiceVView> e)
        {
            // _lastKind is kept across new invoices, but _lastThirdId is cleared after this one
            // use. Only the first invoice created after an add gets the remembered third.
            InitializeDefaultValues(e.NewEntity, _lastThirdId, _lastKind, DefaultFilter);

            _lastThirdId = null;
        }

        private void InitializeDefaultValues(HarvestInvoiceV invoice, Guid? thirdId, HarvestInvoiceKind kind, DefaultFilterSettings defaultFilter)
        {
            ParameterHelper.CheckNullParameter(invoice, "invoice");

            // The new invoice gets a fresh id and today's date; its year and farm come from the
            // default filter settings.
            invoice.Id = Guid.NewGuid();
            invoice.Description = new HarvestInvoiceDescription();
            invoice.Description.Date = DateTime.Today;
            invoice.Description.HarvestYearId = defaultFilter.HarvestYearId;
            invoice.Description.FarmId = DefaultFilterSettingsHelper.GetDefaultFarmId(defaultFilter);            

            var newKind = kind;
            // With no remembered kind, the first kind allowed by the form is used. For example,
            // StockedAndDelivered gives StockInvoice and PickingAndAutoConsumption gives Picking.
            if (newKind == HarvestInvoiceKind.Undefined)
            {
                newKind = ComputeHarvestInvoiceKinds()[0];
            }

            // Delivery gets an empty delivery-line list, and the three stock-based kinds get an
            // empty stock-line list. Any other kind throws.
            switch (newKind)
            {
                case HarvestInvoiceKind.Delivery:
                    invoice.Description.HarvestInvoiceKindId = HarvestInvoiceKind.Delivery;
                    invoice.DeliveryHarvestInvoiceLines = new List<DeliveryHarvestInvoiceLine>();
                    break;
                case HarvestInvoiceKind.StockInvoice:
                    invoice.Description.HarvestInvoiceKindId = HarvestInvoiceKind.StockInvoice;
                    invoice.StockHarvestInvoiceLines = new List<StockHarvestInvoiceLine>();
                    break;
                case HarvestInvoiceKind.StockToLaunchingReason:
                    invoice.Description.HarvestInvoiceKindId = HarvestInvoiceKind.StockToLaunchingReason;
                    invoice.StockHarvestInvoiceLines = new List<StockHarvestInvoiceLine>();
                    break;
                case HarvestInvoiceKind.Picking:
                    invoice.Description.HarvestInvoiceKindId = HarvestInvoiceKind.Picking;
                    invoice.StockHarvestInvoiceLines = new List<StockHarvestInvoiceLine>();
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Without a farm, the given third is discarded and ThirdId ends up null.
            if (invoice.Description.FarmId == Guid.Empty)
            {
                thirdId = null;
            }
            invoice.Description.ThirdId = thirdId;
        }

        private void InputHarvestInvoiceModule_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            // A null argument or an Undefined level is ignored, and CanExecute is left untouched.
            if (e == null || e.NotifierLevel == FooterNotifierLevel.Undefined) return;

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.InitializeLookup:
                    e.CanExecute = true;
                    break;

                // The farm group comes from the invoice's farm, or from the default filter when no
                // farm is set. Group and client kind are then locked so the footer can only create
                // a client within that group.
                case FooterNotifierLevel.InitializeData:
                    Guid farmGroupId;
                    if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.Description.FarmId))
                    {
                        farmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(DefaultFilter);
                    }
                    else
                    {
                        farmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.Description.FarmId);
                    }
                    e.FarmGroupId = farmGroupId;
                    e.LockFarmGroup = true;
                    e.ThirdKind.IsClient = true;
                    e.LockClientKind = true;
                    break;

                // The newly added third is loaded as a client at Init level. The loaded entities
                // are not used; the call only decides through br whether ThirdId is assigned.
                case FooterNotifierLevel.RefreshData:
                    var addedThirdFilter = new LookupExternalThirdFilter();
                    addedThirdFilter.IdsToLoad = new HashSet<Guid>() { e.AddedEntityId };
                    addedThirdFilter.LoadingLevel = LoadingLevel.Init;
                    addedThirdFilter.ThirdKinds = ThirdKinds.Client;

                    Data.BusinessResult br;
                    var addedThirdFilterParams = addedThirdFilter;
                    InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntities(addedThirdFilterParams, out br);
                    CheckBusinessResult(br);

                    // The description enters edit mode before ThirdId changes, and only when the
                    // load reported no violations.
                    if (!br.HasViolations())
                    {
                        CurrentItems.CurrentItem.Description.BeginEdit();
                        CurrentItems.CurrentItem.Description.ThirdId = e.AddedEntityId;
                    }
                    break;
            }
        }

        private void HarvestInvoiceDescription_FarmId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // Farms to load come from the default filter; when it has none, an empty id set is
            // used.
            if (DefaultFilter != null && DefaultFilter.FarmIds != null && DefaultFilter.FarmIds.Any())
            {
                e.Params.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
            }
            else
            {
                e.Params.IdsToLoad = new HashSet<Guid>();
            }            

            if (CurrentItems.CurrentItem != null)
            {
                var harvestInvoice = CurrentItems.CurrentItem;
                // Once the invoice has any stock or delivery lines, the farm lookup is limited to
                // the farm group of the invoice's current farm.
                if (harvestInvoice.StockHarvestInvoiceLines.Count != 0 || harvestInvoice.DeliveryHarvestInvoiceLines.Count != 0)
                {
                    e.Params.FarmGroupIds = new List<Guid>();                    
                    var lookupFarm = GetLookupFarm(CurrentItems.CurrentItem.Description.FarmId);
                    e.Params.FarmGroupIds.Add(lookupFarm.FarmGroupId);
                }
            }

            // Typed filter text switches the lookup to Filtered loading with the criteria as text;
            // otherwise Light loading is used.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filtered;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.Light;
            }
        }

        private void HarvestInvoiceDescription_ThirdId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            // Only clients are offered as thirds.
            e.Params.ThirdKinds = ThirdKinds.Client;

            if (CurrentItems.CurrentItem != null)
            {
                // With no farm chosen, group and company defaults are applied only when function
                // "127" exists and is not Unauthorized; otherwise both stay unset.
                if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.Description.FarmId))
                {
                    if (FunctionManager.Instance.GetFunction("127") != null &&
                        FunctionManager.Instance.GetFunction("127").RightType != Rights.RightType.Unauthorized)
                    {
                        e.Params.FarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(DefaultFilter);
                        e.Params.CompanyId = DefaultFilterSettingsHelper.GetDefaultCompanyId(DefaultFilter);
                    }
                }
                else
                {
                    // With a farm chosen, the group is taken from that farm and the company from
                    // GetCurrentCompanyId.
                    e.Params.FarmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.Description.FarmId);
                    e.Params.CompanyId = GetCurrentCompanyId();
                }
            }
        }

        /// <summary>
        /// Initialisation des paramêtres du lookup pour les lignes de livraison.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs{Lanlavik.PV.Common.Action.LookupHarvestMovementFilter}"/> instance containing the event data.</param>
        private void DeliveryHarvestInvoiceLine_HarvestMovementId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestMovementFilter> e)
        {
            // Without a current invoice, the parameters are left as received.
            if (CurrentItems.CurrentItem == null) return;

            var invoice = CurrentItems.CurrentItem;

            // Only direct-to-place movements of the invoice's year, farm and third are offered.
            // Every other field is set to its base value here, and only the BeginEdit branch below
            // tightens them.
            e.Params.HarvestYearId = invoice.Description.HarvestYearId;
            e.Params.FarmIds = invoice.Description.FarmId.Yield().ToList();
            e.Params.HarvestDestinationKind = HarvestDestinationKind.DirectToPlace;
            e.Params.ThirdId = invoice.Description.ThirdId;
            e.Params.HaveRemainingQuantity = false;
            e.Params.ToHide = null;
            e.Params.SelectedKeys = null;
            e.Params.FilterValue = null;

            if (e.FilterParams != null)
            {
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }

            // When a line starts editing, only movements with remaining quantity are offered.
            // Movements already used on any delivery line of this invoice are hidden, and the
            // current line's movement is marked as selected.
            if (e.CurrentTrigger == InitializeTrigger.BeginEdit)
            {
                e.Params.HaveRemainingQuantity = true;
                e.Params.ToHide = new HashSet<Guid>(invoice.DeliveryHarvestInvoiceLines.Select(item => item.HarvestMovementId));

                if (invoice.DeliveryHarvestInvoiceLines.CurrentItem != null)
                {
                    e.Params.SelectedKeys = new HashSet<Guid>() { invoice.DeliveryHarvestInvoiceLines.CurrentItem.HarvestMovementId };
                }
            }
        }

        #region LoadData

        /// <summary>
        /// Shows the wait status, loads the invoices for the allowed kinds and always returns true.
        /// Errors are reported only through CheckBusinessResult, which runs whether the load
        /// succeeded or not.
        /// </summary>
        public bool LoadData()
        {
            Wait.ShowWaitStatus();

            var loadFilter = new HarvestInvoiceFilter() { DefaultFilterSettings = DefaultFilter, HarvestInvoiceKinds = ComputeHarvestInvoiceKinds() };

            var br = ServiceProviderHelper<IInputHarvestInvoiceService>.Instance.Load(loadFilter);

            if (br.IsSuccess)
            {
                // The movement lookup provider is cleared before the new invoices are used to
                // initialize lookups.
                InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description).Clear();

                var items = br.Value.OrderBy(harvestInvoice => harvestInvoice.Description.Date).ToList();

                InitializeLookups(items, br);

                var viewItems = items.Select(item => CreateHarvestInvoiceV(item)).ToList();

                AddMissingCharacteristics(viewItems);

                // InitializeLookups shares br, so success is checked again; if it added a
                // violation, CurrentEntities keeps its previous content.
                if (br.IsSuccess)
                {
                    CurrentEntities.LoadFrom(viewItems);
                }
            }

            CheckBusinessResult(br);

            return true;
        }

        #endregion

        /// <summary>
        /// Maps FormKind to the two invoice kinds it handles. The order matters because
        /// InitializeDefaultValues takes element 0 as the default kind. Undefined or any other form
        /// kind throws.
        /// </summary>
        private List<HarvestInvoiceKind> ComputeHarvestInvoiceKinds()
        {
            var result = new List<HarvestInvoiceKind>();
            switch (FormKind)
            {
                case HarvestInvoiceFormKind.StockedAndDelivered:
                    result.Add(HarvestInvoiceKind.StockInvoice);
                    result.Add(HarvestInvoiceKind.Delivery);
                    return result;

                case HarvestInvoiceFormKind.PickingAndAutoConsumption:
                    result.Add(HarvestInvoiceKind.Picking);
                    result.Add(HarvestInvoiceKind.StockToLaunchingReason);
                    return result;

                case HarvestInvoiceFormKind.Undefined:
                default:
                    throw new NotImplementedException();
            }
        }
    }
}

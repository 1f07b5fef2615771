/*
 * Manages the list of input supply invoice entries, adding supplier-specific behaviour on top of
 * the shared supply entry module. The static constructor enables grouped totals for the generic
 * base. Each instance then subscribes to the supplier and batch number lookup initializations, to
 * unit and farm changes and to entity validation, and it posts the footer notifier subscription to
 * the synchronization context so that it runs after construction. Validation checks item discounts
 * against gross amounts and keeps percentages within 0 to 100. Aggregate totals are recomputed
 * from CurrentItems through DependOn attributes, and before saving a service call detects an
 * existing invoice and asks the user to confirm.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UI.Economic.Supply;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice
{
    using Lanlavik.PV.Core.Third;
    using System.Data;
    /// <summary>
    /// Représente le module d'une liste de factures
    /// </summary>
    public class InputSupplyInvoiceModule : InputSupplyEntryModule
    {

        /// <summary>
        /// Description object for this module, registered with the solution execution scope.
        /// </summary>
        internal static ObjectDescription<InputSupplyInvoiceModule> StockDescription = new ObjectDescription<InputSupplyInvoiceModule>(ObjectScope.SolutionExecution);
        /// <summary>
        /// Read once, when the type is initialized, from the solution's main currency, then reused
        /// by every label property below; a currency change later in the session is not reflected
        /// in the labels.
        /// </summary>
        private static string _currencySymbol = FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol;

        #region Constructors
        /// <summary>
        /// Constructeur statique : regroupement avec totaux
        /// </summary>
        static InputSupplyInvoiceModule()
        {
            // These are static members of the base closed over SupplyEntry and SupplyEntryView, so
            // the setting applies to every module sharing that closed generic type, not only to
            // invoices.
            PVModule<SupplyEntry, SupplyEntryView>.IsGroupedWithTotals = true;
            // Keys are description property paths and values are the names of the group totals;
            // for example SupplyEntryDescription.NetAmount is summed per group under
            // RegroupTotalsNetAmount.
            PVModule<SupplyEntry, SupplyEntryView>.GroupNameTotals = new Dictionary<string, string>
            {
                { "SupplyEntryDescription.NetAmount", "RegroupTotalsNetAmount" },
                { "SupplyEntryDescription.PercentageAmount", "RegroupTotalsPercentageAmount" },
                { "SupplyEntryDescription.GrossAmount", "RegroupTotalsGrossAmount" },
                { "SupplyEntryDescription.RegroupGrossAmountWithoutSupplyReturn", "RegroupGrossAmountWithoutSupplyReturn" },
                { "SupplyEntryDescription.DiscountAmount", "RegroupTotalsDiscountAmount" }
            };
        }

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public InputSupplyInvoiceModule()
        {            
            // Abonnement à l'événement SupplyEntryDescriptionView.ThirdIdProperty.Initialize
            LookupExternalThirdModule.LookupEvents[SupplyEntryDescriptionView.ThirdIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupExternalThirdFilter>>(InputSupplyInvoiceModule_Initialize);
            // Abonnement à l'événement ItemSupplyEntryView.SupplyBatchNumberIdsProperty.Initialize
            LookupSupplyBatchNumberModule.LookupEvents[ItemSupplyEntryView.SupplyBatchNumberIdsProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyBatchNumberFilter>>(LookupSupplyBatchNumberModule_Initialize);
            // Evènement sur l'entité

            System.ComponentModel.AsyncOperationManager.SynchronizationContext.Post(o =>
               AddNotifier(),
            null);

            // Attached to the shared UnitIdProperty descriptor, so it fires for a unit change on
            // any item entry and keeps PurchaseUnit in step with the selected unit.
            ItemSupplyEntryView.UnitIdProperty.Changed += UnitIdProperty_Changed;

            // When the farm changes, the handler checks that the chosen supplier still belongs to
            // the new farm group.
            SupplyEntryDescriptionView.FarmIdProperty.Changed += FarmIdProperty_Changed;

            // Adds the discount and percentage consistency rules to the validation of every supply
            // entry view.
            SupplyEntryView.SupplyEntryViewInstance.Validating += SupplyEntryViewInstance_Validating;

            // Montrer les articles par défaut
            CurrentTabControlIndex = 1;
        }


        #endregion Constructors

        #region Events

        /// <summary>
        /// Walks every item line, then the header. An item whose discount exceeds its gross gets a
        /// range error and skips its percentage check. Otherwise the item percentage must lie in
        /// 0..100. The header percentage is only checked when no item error was raised. Example:
        /// discount 120 and gross 99.999 give an error with range 0 to 100.00.
        /// </summary>
        private void SupplyEntryViewInstance_Validating(object sender, Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<SupplyEntry, SupplyEntryView> e)
        {
            // Set by any item error; it suppresses the header percentage check so that item errors
            // are shown first.
            bool hasDiscountError = false;
            // Upper bound shared by the item and header percentage checks.
            var PercentageAmount = 100;
            // grossAmount is reused further down to hold percentage values, not only gross
            // amounts.
            Nullable<decimal> discountAmount, grossAmount;
            if (e.EntityView.ItemSupplyEntries != null)
            {
                foreach (var item in e.EntityView.ItemSupplyEntries)
                {
                    discountAmount = item.DiscountAmount;
                    if(discountAmount != null)
                    {
                        grossAmount = item.GrossAmount;
                        if(grossAmount != null)
                        {
                            discountAmount = item.DiscountAmount;
                            grossAmount = item.GrossAmount;
                            if (discountAmount > grossAmount && discountAmount != null && grossAmount != null)
                            {

                                // Message arguments are the allowed range, from 0 to the gross
                                // amount rounded to two decimals.
                                e.BusinessResult.AddError(() => item.DiscountAmount,
                                BusinessErrorKindsPV.FieldRef.Consistency, "Common.Message.ValueInRangeError", 0, decimal.Round(item.GrossAmount.Value, 2));
                                hasDiscountError = true;
                                continue;  // pas de deuxième message
                                            
                            }
                        }

                        // The item percentage is only tested for lines that have a discount
                        // amount, because this check sits inside the discount null test.
                        grossAmount = item.PercentageAmount;
                        if (grossAmount != null)
                        {
                            grossAmount = item.PercentageAmount;
                            if (grossAmount < 0 || grossAmount > PercentageAmount)
                            {
                                e.BusinessResult.AddError(() => item.PercentageAmount,
                                    BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.Supply.Message.PercentageAmountConsistencyError");
                                hasDiscountError = true;
                            }
                        }
                    }
                }
            }
            // The header percentage is validated only when no item line was rejected.
            if (!hasDiscountError)
            {
                grossAmount = e.EntityView.SupplyEntryDescription.PercentageAmount;
                if (grossAmount != null)
                {
                    grossAmount = e.EntityView.SupplyEntryDescription.PercentageAmount;
                    if (grossAmount < 0 || grossAmount > PercentageAmount)
                    {
                        e.BusinessResult.AddError(()=> e.EntityView.SupplyEntryDescription.PercentageAmount,
                            BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.Supply.Message.PercentageAmountConsistencyError");
                    }
                }
            }
        }
        #endregion Events

        #region Methods

        /// <summary>
        /// Subscribes to the external third footer notifier. The constructor posts this call
        /// instead of making it directly, so it runs when the synchronization context processes the
        /// queued callback.
        /// </summary>
        void AddNotifier()
        {
            InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += InputSupplyInvoiceModule_Notified;
        }

        /// <summary>
        /// Prepares the supplier lookup. It always restricts the lookup to suppliers. If the
        /// current entry has a farm, the lookup is scoped to that farm's group and the current
        /// company. Without a farm, and when function "127" exists with a right other than Edit, it
        /// falls back to the default filter's farm group and company. Text filtering loads at
        /// Level3, while an initial load uses Level4 and preselects the current supplier.
        /// </summary>
        void InputSupplyInvoiceModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            // Filtre sur le type de tiers Fournisseur
            e.Params.ThirdKinds = ThirdKinds.Supplier;

            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.SupplyEntryDescription.FarmId != Guid.Empty)
                {
                    e.Params.FarmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.SupplyEntryDescription.FarmId);
                    e.Params.CompanyId = GetCurrentCompanyId();
                }
                else if (FunctionManager.Instance.GetFunction("127") != null && FunctionManager.Instance.GetFunction("127").RightType != RightType.Edit)
                {
                    // Used only when the entry has no farm yet; both values come from the module's
                    // default filter settings.
                    e.Params.FarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(DefaultFilter);
                    e.Params.CompanyId = DefaultFilterSettingsHelper.GetDefaultCompanyId(DefaultFilter);
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Level3;
                // The typed criteria becomes the server-side filter value.
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                e.Params.LoadingLevel = LoadingLevel.Level4;
                // An empty key set is passed when no supplier is chosen, so nothing is
                // preselected.
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyEntryDescription.ThirdId.HasValue)
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.SupplyEntryDescription.ThirdId.Value };
                else
                    e.Params.SelectedKeys = new HashSet<Guid>();
            }
        }

        /// <summary>
        /// Prepares the batch number lookup for an item line. Data kind and loading level are set
        /// first, so they apply even when no item line can be found and the method returns early.
        /// It then narrows the lookup by the line's supply and by its farm's group.
        /// </summary>
        void LookupSupplyBatchNumberModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupSupplyBatchNumberFilter> e)
        {
            // Filtre pour n'avoir que les lots saisis sue le > stock, injections, collectés, consommés (pas les livraisons)
            // Filtre pour n'avoir que les lots non détruits
            e.Params.DataKinds = DataKinds.UsedOnly;

            // Filtre par TextBox
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Level3;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // A single typed character is enough to start a filtered search.
                e.Params.FilterValueMinLength = 1;
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                e.Params.LoadingLevel = LoadingLevel.Level4;
            }

            // Uses the sender when it is an item view; otherwise it falls back to the current line
            // of the current entry, and either may be null.
            ItemSupplyEntryView itemSupplyEntryView = sender as ItemSupplyEntryView ?? CurrentItems.CurrentItem?.ItemSupplyEntries?.CurrentItem;
            if (itemSupplyEntryView == null)
                return;
            // An empty supply id leaves the lookup unrestricted by supply.
            Guid supplyId = itemSupplyEntryView.SupplyId;

            if (!GuidHelper.IsNullOrEmpty(supplyId))
            {
                e.Params.SupplyId = supplyId;
            }

            // Relies on the item's parent view being a SupplyEntryView in order to read the farm.
            Guid currentFarmId = (itemSupplyEntryView.ParentView as SupplyEntryView).SupplyEntryDescription.FarmId;

            if (!GuidHelper.IsNullOrEmpty(currentFarmId))
            {
                e.Params.FarmGroupId = GetFarmGroupId(currentFarmId);
            }


            // Preselected keys come from the current line of the current entry, which is not
            // necessarily the item view resolved above.
            if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ItemSupplyEntries != null && CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem != null && CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.SupplyBatchNumberIds != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid>(CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem.SupplyBatchNumberIds);
            }

        }

        /// <summary>
        /// Reacts to footer notifications from the external third form. Add is always allowed. View
        /// pins the farm group and forces, then locks, the supplier kind. BeforeAddNotified loads
        /// the newly created third and assigns it to the current entry. A null argument or the None
        /// level is ignored.
        /// </summary>
        void InputSupplyInvoiceModule_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            if (e == null || e.NotifierLevel == FooterNotifierLevel.None)
                return;

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.Add:
                    e.CanExecute = true;
                    break;
                case FooterNotifierLevel.View:
                    // Takes the entry's farm group, or the default filter's group when the entry
                    // has no farm; CurrentItems.CurrentItem is expected to be set here.
                    e.FarmGroupId = GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.SupplyEntryDescription.FarmId) ? DefaultFilterSettingsHelper.GetDefaultFarmGroupId(DefaultFilter) : GetFarmGroupId(CurrentItems.CurrentItem.SupplyEntryDescription.FarmId);
                    e.LockFarmGroup = true;

                    //Forcer le type de tiers fournisseur
                    e.ThirdKind.IsSupplier = true;
                    e.LockSupplierKind = true; //empêcher la modification du type
                    break;
                case FooterNotifierLevel.BeforeAddNotified:     //On renseigne par défaut
                    LookupExternalThirdFilter filterParams = new LookupExternalThirdFilter();

                    // Loads only the newly added third, at a light Level2.
                    filterParams.IdsToLoad = new HashSet<Guid> { e.AddedEntityId }; // e.AddedEntityId est envoyé dans le service

                    filterParams.LoadingLevel = LoadingLevel.Level2;
                    filterParams.ThirdKinds = ThirdKinds.Supplier; // Plus rapide car permet de bypasser la requête à l'entité (cf ControlManagementCodeHelper.IsManagementCodeUnique())

                    BusinessResult result;

                    var desc = InstanceFor<LookupExternalThirdDataProvider>().GetEntities(filterParams, out result);
                    // Reported before the assignment; the supplier is set only when the load
                    // raised no violations.
                    CheckBusinessResult(result);
                    if (!result.HasViolations())
                    {
                        // Puts the description into edit mode so that setting ThirdId is tracked
                        // as a pending change.
                        CurrentItems.CurrentItem.SupplyEntryDescription.BeginEdit();
                        CurrentItems.CurrentItem.SupplyEntryDescription.ThirdId = e.AddedEntityId;
                    }

                    break;
            }
        }

        /// <summary>
        /// Marks an item line as using the purchase unit when its selected unit equals the supply's
        /// PurchaseUnitId. For example, if a supply is bought in bags and the user picks bags,
        /// PurchaseUnit becomes true; any other unit sets it to false. The handler returns without
        /// change when there is no current line or the supply cannot be found.
        /// </summary>
        void UnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ItemSupplyEntry, ItemSupplyEntryView, Guid> e)
        {
            if (CurrentItems.CurrentItem.ItemSupplyEntries == null || CurrentItems.CurrentItem.ItemSupplyEntries.CurrentItem == null)
                return;

            var lookupSupply = InstanceFor<LookupSupplyDataProvider>().GetEntity(e.EntityView.SupplyId);

            if (lookupSupply == null)
                return;
            bool pu = false;
            if (GuidHelper.IsEqual(lookupSupply.PurchaseUnitId, e.CurrentValue))
            {
                pu = true;
            }

            // Edit mode is opened before PurchaseUnit is written, so the flag change is recorded
            // on the view.
            e.EntityView.BeginEdit();
            e.EntityView.PurchaseUnit = pu;
        }

        /// <summary>
        /// Keeps the supplier consistent with the farm. It reloads the suppliers visible for the
        /// new farm's group and the current company, and clears ThirdId when the selected supplier
        /// is not among them. Nothing happens when no supplier is set.
        /// </summary>
        void FarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyEntryDescription, SupplyEntryDescriptionView, Guid> e)
        {
            if (!e.EntityView.ThirdId.IsNullOrEmpty())
            {
                var thirdId = e.EntityView.ThirdId.Value;
                var keepThird = false;

                LookupExternalThirdFilter filterParams = new LookupExternalThirdFilter();

                filterParams.FarmGroupId = GetFarmGroupId(e.CurrentValue);
                filterParams.CompanyId = GetCurrentCompanyId();
                filterParams.ThirdKinds = ThirdKinds.Supplier;
                filterParams.LoadingLevel = LoadingLevel.Level4;

                BusinessResult result;

                var thirdList = InstanceFor<LookupExternalThirdDataProvider>().GetEntities(filterParams, out result);
                foreach (var t in thirdList)
                {
                    if (t.Id == thirdId)
                    {
                        keepThird = true;
                        break;
                    }
                }
                if (!keepThird)
                {
                    // Clearing forces the user to choose a supplier valid for the new farm group.
                    e.EntityView.ThirdId = null;
                }
                // The business result is checked only after the list has been walked and the
                // supplier possibly cleared.
                CheckBusinessResult(result);
            }
        }
        #endregion Methods

        #region Properties
        /// <summary>
        /// Obtention du type d'enregistrement en mode DefaultEntry
        /// </summary>
        public override SupplyEntryKind DefaultSupplyEntryKind { get { return SupplyEntryKind.Input; } }

        /// <summary>
        /// Supply information is requested at the Used level for invoice entries.
        /// </summary>
        public override SupplyEntryKindInfoLevel SupplyEntryKindInfoLevel
        {
            get { return SupplyEntryKindInfoLevel.Used; }
        }

        /// <summary>
        /// Tells the supply lookup to display stock figures.
        /// </summary>
        public override bool IsStockDisplayedInLookupSupply
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Enables purchase unit handling, which the unit change handler above maintains on each
        /// item line.
        /// </summary>
        public override bool ManagePurchaseUnit
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Obtention du message d'info suppression
        /// </summary>
        public override string DeleteMessagePath { get { return "Core.Economic.Supply"; } }
        /// <summary>
        /// Montant total avec devise
        /// </summary>
        public static string TotalWithCurrencyLabel { get { return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputSupplyInvoiceForm.SupplyInvoiceTotalLabel", _currencySymbol); } }
        /// <summary>
        /// Montant total net avec devise
        /// </summary>
        public static string NetTotalWithCurrencyLabel { get { return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputSupplyInvoiceForm.SupplyInvoiceNetTotalLabel", _currencySymbol); } }
        /// <summary>
        /// Montant total de la remise en valeur avec devise
        /// </summary>
        public static string DiscountWithCurrencyLabel { get { return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputSupplyInvoiceForm.SupplyInvoiceDiscountLabel", _currencySymbol); } }
        /// <summary>
        /// Montant unitaire net avec devise
        /// </summary>
        public static string NetPriceWithCurrencyLabel { get { return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputSupplyInvoiceForm.SupplyInvoiceNetPriceLabel", _currencySymbol); } }
        /// <summary>
        /// Montant unitaire brut avec devise
        /// </summary>
        public static string UnitPriceWithCurrencyLabel { get { return ApplicationResources.Instance.GetString("Core.Economic.Supply.InputSupplyInvoiceForm.SupplyInvoiceUnitPriceLabel", _currencySymbol); } }

        /// <summary>
        /// Somme des montant nets HT pour les écritures de facture
        /// </summary>
        [DependOn("CurrentItems[AnyItems].SupplyEntryDescription.NetAmount")]
        [DependOn("CurrentItems.Count")]
        public decimal TotalsNetAmount
        {
            get
            {
                // Entries with a null net amount are skipped, so an empty list or an all-null list
                // sums to 0.
                decimal result = default(decimal);

                foreach (var v in CurrentItems)
                {
                    if (v.SupplyEntryDescription.NetAmount != null)
                    {
                        result += v.SupplyEntryDescription.NetAmount.Value;
                    }
                }

                return result;
            }
        }


        /// <summary>
        /// Somme des montant bruts HT pour les écritures de facture
        /// </summary>
        [DependOn("CurrentItems[AnyItems].SupplyEntryDescription.GrossAmount")]
        [DependOn("CurrentItems.Count")]
        public decimal TotalsGrossAmount
        {
            get
            {
                // Same pattern as the net total: null gross amounts contribute nothing.
                decimal result = default(decimal);

                foreach (var v in CurrentItems)
                {
                    if (v.SupplyEntryDescription.GrossAmount != null)
                    {
                        result += v.SupplyEntryDescription.GrossAmount.Value;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Somme des montant bruts HT pour les écritures de facture, hors retours fournisseur
        /// </summary>
        [DependOn("CurrentItems[AnyItems].SupplyEntryDescription.GrossAmount")]
        [DependOn("CurrentItems.Count")]
        public decimal TotalsGrossAmountWithoutSupplyReturn
        {
            get
            {
                decimal result = default(decimal);

                foreach (var v in CurrentItems)
                {
                    // Entries of the ReturnToSupplier kind are excluded; the kind is stored as an
                    // int, hence the cast on the enum.
                    if (v.SupplyEntryDescription.SupplyEntryKind != (int)SupplyEntryKind.ReturnToSupplier)
                    {
                        if (v.SupplyEntryDescription.GrossAmount != null)
                        {
                            result += v.SupplyEntryDescription.GrossAmount.Value;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Somme des montant de remise en valeur pour les écritures de facture
        /// </summary>
        [DependOn("CurrentItems[AnyItems].SupplyEntryDescription.DiscountAmount")]
        [DependOn("CurrentItems[AnyItems].SupplyEntryDescription.SupplyEntryKind")]
        [DependOn("CurrentItems.Count")]
        public decimal TotalsDiscountAmount
        {
            get
            {
                decimal result = default(decimal);
                foreach (var v in CurrentItems)
                {
                    // The discount is computed from each description by the helper rather than
                    // read from a stored field; null results are skipped.
                    decimal? discountAmount = SupplyEntryComputeHelper.ComputeDiscountAmount(v.SupplyEntryDescription);
                    if (discountAmount != null)
                    {
                        result += discountAmount.Value;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Somme des montant de pourcentage pour les écritures de facture
        /// </summary>
        [DependOn("TotalsDiscountAmount")]
        [DependOn("TotalsGrossAmountWithoutSupplyReturn")]
        [DependOn("CurrentItems.Count")]
        public decimal TotalsPercentageAmount
        {
            get
            {
                // Discount total as a percentage of the gross total without returns, with a zero
                // denominator yielding 0 to avoid a division error. Example: discounts of 25 over
                // a gross of 200 give 12.5. The numerator sums every entry, returns included.
                return (TotalsGrossAmountWithoutSupplyReturn == 0) ?
                    0 :
                    TotalsDiscountAmount / TotalsGrossAmountWithoutSupplyReturn * 100;
            }
        }

        public static RightType ImportRightType
        {
            get
            {
                // Edit is returned only when function "241" has no right and function "150" grants
                // the Invoicing right; every other combination returns None.
                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "241")
                    && FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "150", RightKind.Invoicing))
                    return RightType.Edit;
                else
                    return RightType.None;
            }
        }

        #endregion Properties

        #region METHODES DE MIGRATION A SUPPRIMER


        /// <summary>
        /// Wrapper around AddNotifier with an object parameter matching a callback signature; the
        /// argument is ignored.
        /// </summary>
        void AddNotifierCallback(Object o)
        {
            AddNotifier();
        }




        #endregion METHODES DE MIGRATION A SUPPRIMER

        /// <summary>
        /// Runs before saving. For an entry being added or modified, it asks the service whether a
        /// matching invoice already exists, and on a positive answer it shows a confirmation.
        /// Cancel aborts the save by returning false; any other answer continues to the base
        /// checks.
        /// </summary>
        protected override bool BeforeSaveExecuted()
        {
            if (CurrentItems.CurrentItem != null)
            {
                // IsAdding is read through the editable adapter, while IsModifying comes from the
                // view itself.
                if ((CurrentItems.CurrentItem as EditableAdapterBase<SupplyEntry>).IsAdding || CurrentItems.CurrentItem.IsModifying)
                {
                    IInputSupplyEntryService service = ServiceProviderHelper<IInputSupplyEntryService>.Instance;
                    SupplyEntryCollection supplyEntries = new SupplyEntryCollection();
                    // The service expects a collection, so the single entity being edited is
                    // wrapped in one.
                    supplyEntries.Add((CurrentItems.CurrentItem as EditableAdapterBase<SupplyEntry>).UpdatingEntity);
                    var businessResult = service.CheckSupplyInvoiceAlreadyExists(supplyEntries);
                    CheckBusinessResult(businessResult);
                    // Value is true when the service reports an existing invoice; the business
                    // result is checked before this value is read.
                    if (businessResult.Value)
                    {
                        var res = DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Economic.Supply.Message.AlreadyExistsWarning"));
                        if (res == System.Windows.MessageBoxResult.Cancel)
                        {
                            return false;
                        }
                    }
                }
            }
            // The base implementation may still veto the save after the duplicate check passes.
            return base.BeforeSaveExecuted();
        }
    }
}

/*
 * Backs the screen where operation prices are entered per hour, per surface unit and per piece of
 * work for the harvest year of the module's default filter. The constructor wires three things in
 * order: an economic-data notifier that only sets NeedRefresh, the manager's save event that sends
 * the current item to IInputOperationPriceService, and an OperationPriceBusinessFilterModule whose
 * filter is loaded once. LoadData caches the plot surface unit and currency symbol that the column
 * headers use, then loads the prices and the cost-kind lookups into the module.
 * RetrieveOperationPriceCommand saves pending edits, asks for confirmation, calls the service's
 * RetrieveOperationPrice for another harvest year and then reloads.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Economic.Operation
{
    public class InputOperationPriceModule : PVModule<OperationPrice, InputOperationPrice.OperationPriceView>
    {
        /// <summary>
        /// Informe si le module à besoin d'être actualisé
        /// </summary>
        public bool NeedRefresh { get; set; }

        /// <summary>
        /// Registers the command under the name RetrieveOperationPriceCommand; when it runs, the
        /// static handler receives this module as e.EntityView.
        /// </summary>
        public static readonly ViewCommandProperty<InputOperationPriceModule> RetrieveOperationPriceCommandProperty =
            new ViewCommandProperty<InputOperationPriceModule>("RetrieveOperationPriceCommand", RetrieveOperationPriceCommand_Execute);

        public ViewCommand RetrieveOperationPriceCommand { get { return GetValue(RetrieveOperationPriceCommandProperty); } }

        private static void RetrieveOperationPriceCommand_Execute(object sender, ViewCommandExecutedEventArgs<InputOperationPriceModule> e)
        {
            // Pending edits are saved first through the default save path, and a failed save
            // abandons the retrieval, so the reload at the end cannot discard unsaved edits.
            if (!e.EntityView.Manager.SaveExecutedDefault(e.EntityView))
            {
                return;
            }
            // Despite its name, currentHarvestYear holds the id that GetHarvestYear returns in
            // NavigationMode.HarvestYear for the filter's year; this is the year shown first in
            // the confirmation and passed to the service.
            var currentHarvestYear = e.EntityView
                .InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                .GetHarvestYear(e.EntityView.DefaultFilter.HarvestYearId, NavigationMode.HarvestYear);
            // An empty id, or a lookup that gives back the filter's own year, leaves no other year
            // to retrieve from, so the failure message is shown and nothing is called.
            if (currentHarvestYear.IsNullOrEmpty() || currentHarvestYear.IsEqual(e.EntityView.DefaultFilter.HarvestYearId))
            {
                DialogBox.ShowMessage("Core.Economic.Operation.InputOperationPriceForm.RetrieveOperationPricesFailedMessage", MessageBoxButton.OK);
                return;
            }
            // Both entities are resolved only so their YearId values can fill the confirmation
            // text.
            var harvestPreced = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(currentHarvestYear);
            var harvestCurrent = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(e.EntityView.DefaultFilter.HarvestYearId);
            if (DialogBox.ShowMessage("Core.Economic.Operation.InputOperationPriceForm.ConfirmRetrieveOperationPrices", MessageBoxButton.YesNo, harvestPreced.YearId, harvestCurrent.YearId) == MessageBoxResult.No)
            {
                return;
            }
            // The service receives the whole default filter plus the other year's id; any
            // violations are reported by CheckBusinessResult and stop the method before the
            // reload.
            BusinessResult result = ServiceProviderHelper<IInputOperationPriceService>.Instance.RetrieveOperationPrice(e.EntityView.DefaultFilter, currentHarvestYear);
            if (!e.EntityView.CheckBusinessResult(result))
            {
                return;
            }
            // Reloading replaces CurrentEntities with the service's new state, and moving to the
            // first row changes CurrentPosition, which the headers depend on.
            e.EntityView.LoadData();
            e.EntityView.CurrentItems.MoveCurrentToFirst();
        }

        /// <summary>
        /// Libellé de la colonne coût horaire
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.IsEmpty")]
        public string HourlyPriceHeader
        {
            get
            {
                // The DependOn attributes make this header re-read when the current row or
                // emptiness changes; the year stays empty while DefaultFilter is null, and the
                // currency symbol is the one LoadData cached.
                string harvestYear = string.Empty;
                if (DefaultFilter != null)
                {
                    harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                }
                return ApplicationResources.Instance.GetString("Core.Economic.Operation.InputOperationPriceForm.HourlyPriceHeader", _currencySymbol, harvestYear);
            }
        }

        /// <summary>
        /// Libellé de la colonne coût à la surface (SAU)
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.IsEmpty")]
        public string SurfacePriceHeader
        {
            get
            {
                // _plotUnit is only set by LoadData, so before the first load, or if the unit
                // service returned null, the header is empty instead of failing on Symbol.
                if (_plotUnit == null)
                {
                    return string.Empty;
                }

                string harvestYear = string.Empty;
                if (DefaultFilter != null)
                {
                    harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                }
                return ApplicationResources.Instance.GetString("Core.Economic.Operation.InputOperationPriceForm.SurfacePriceHeader", _plotUnit.Symbol, _currencySymbol, harvestYear);
            }
        }

        /// <summary>
        /// Libellé de la colonne coût par unité de travail
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.IsEmpty")]
        public string PieceWorkPriceHeader
        {
            get
            {
                // Uses the same year lookup as the other two headers; only the resource key and
                // the format arguments differ.
                string harvestYear = string.Empty;
                if (DefaultFilter != null)
                {
                    harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
                }
                return ApplicationResources.Instance.GetString("Core.Economic.Operation.InputOperationPriceForm.PieceWorkPriceHeader", _currencySymbol, harvestYear);
            }
        }

        public OperationPriceFilter OperationPriceFilter
        {
            // The filter is held by the business filter module; the as-cast is non-null only
            // because the constructor installs an OperationPriceBusinessFilterModule, so any other
            // module type would make both accessors throw.
            get { return (BusinessFilterModule as OperationPriceBusinessFilterModule).CurrentEntity; }
            set { (BusinessFilterModule as OperationPriceBusinessFilterModule).CurrentEntity = value; }
        }

        #region filter

        public override bool HasBusinessFilterApplied
        {
            get
            {
                // Only OnlyLoadUsed counts as an applied filter; the value stored through the
                // setter is not read by this getter.
                if (OperationPriceFilter.OnlyLoadUsed)
                {
                    return true;
                }
                return false;
            }
            set { base.HasBusinessFilterApplied = value; }
        }
        #endregion

        /// <summary>
        /// Entête du libellé "chantier"
        /// </summary>
        public static string FarmGroupHeaderLabel
        {
            get
            {
                // The header shows only when right "127" is not None; right "19" then picks the
                // farm label when it is None and the farm group label otherwise. When "127" is
                // None the header is empty.
                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "127"))
                {
                    if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "19"))
                    {
                        return ApplicationResources.Instance.GetString("Core.Third.Farm.Message.FarmLabel");
                    }
                    else
                    {
                        return ApplicationResources.Instance.GetString("Core.Third.Farm.Message.FarmGroupLabel");
                    }
                }
                return string.Empty;
            }
        }

        public static Rights.RightType FarmGroupOverrideRightType
        {
            get
            {
                // For the Lanlavik customer kind, or when right "127" is None, the farm group is
                // raised to Executed; otherwise it stays Edited.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Lanlavik || FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "127"))
                {
                    return Rights.RightType.Executed;
                }
                return Rights.RightType.Edited;
            }
        }

        public static Rights.RightType FarmGroupColumnOverrideRightType
        {
            get
            {
                // Uses the same condition as FarmGroupOverrideRightType, but falls back to
                // Displayed instead of Edited.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Lanlavik || FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "127"))
                {
                    return Rights.RightType.Executed;
                }
                return Rights.RightType.Displayed;
            }
        }

        /// <summary>
        /// Entête du libellé "simulation paiement à besoin"
        /// </summary>
        public static string PieceWorkPayementHeader
        {
            get { return ApplicationResources.Instance.GetString("Core.Economic.Operation.InputOperationPriceForm.PieceWorkPayementHeader"); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public InputOperationPriceModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // HostModule is assigned before the filter is loaded because the filter module's
            // IsAlive casts HostModule back to this type.
            InstanceFor<UINotifier<EconomicNotifierEventArgs>>(EconomicDataChangedNotifierDescriptions.EconomicDataChangedNotifierDescription).Notified += InputOperationPriceModule_Notified;
            Manager.SaveExecuted += Manager_SaveExecuted;
            BusinessFilterModule = new OperationPriceBusinessFilterModule() { HostModule = this };
            LoadBusinessFilterModule();
        }

        private void InputOperationPriceModule_Notified(object sender, EconomicNotifierEventArgs e)
        {
            // Only the simulation-operation-price concept matters here; the flag is set but
            // nothing is reloaded, so whoever reads NeedRefresh must call LoadData.
            if (e.EconomicConcept == EconomicConcept.SimulationOperationPrice)
            {
                NeedRefresh = true;
            }
        }

        /// <summary>
        /// Appelle la méthode UpdateOperationPrices du service
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">Event arguments from the Manager</param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Only the current item's UpdatingEntity is sent, wrapped in a one-element collection,
            // which fits the item save mode given to the base constructor. On violations the
            // messages are attached to that item and e.Success is set to false so the save counts
            // as failed; with no violations the event is left as it is.
            IInputOperationPriceService service = ServiceProviderHelper<IInputOperationPriceService>.Instance;
            OperationPriceCollection collection = new OperationPriceCollection();
            collection.Add(CurrentItems.CurrentItem.UpdatingEntity);
            BusinessResult result = service.UpdateOperationPrices(collection);
            if (result.HasViolations())
            {
                CurrentItems.CurrentItem.CheckBusinessResult(result);
                e.Success = false;
            }
        }

        /// <summary>
        /// Surface unit for the surface header, cached by LoadData; null until the first load.
        /// </summary>
        private Lanlavik.PV.Common.List.Unit.Unit _plotUnit;
        /// <summary>
        /// Main currency symbol of the solution, cached by LoadData for all three price headers.
        /// </summary>
        private string _currencySymbol;

        /// <summary>
        /// Appelle la méthode LoadOperationPrices du service
        /// </summary>
        /// <returns>true si la méthode LoadOperationPrices du service s'exécute correctement, sinon false</returns>
        public bool LoadData()
        {
            Wait.ShowWaitStatus();
            // Header data is refreshed on every load, before the prices, so the headers follow the
            // current solution settings.
            _plotUnit = ServiceProviderHelper<ILoadUnitService>.Instance.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.SurfaceTotalAgricole, out var unitResult);
            _currencySymbol = FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol;
            BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> result = null;

            // ApplyRights is set on each load before the filter goes to the service; with no
            // filter this step is skipped and null is passed on.
            if (OperationPriceFilter != null)
            {
                OperationPriceFilter.ApplyRights = true;
            }
            result = ServiceProviderHelper<IInputOperationPriceService>.Instance.LoadOperationPrices(OperationPriceFilter);
            // Cost-kind lookups load only if the prices loaded, and their result is merged so that
            // one CheckBusinessResult reports both. The prices are kept only if the merged result
            // succeeds: a lookup failure leaves CurrentEntities unchanged and returns false.
            if (result.IsSuccess)
            {
                BusinessResult discountResult = InitializeLookupOperationPrices();
                result.Merge(discountResult);
            }
            bool success = CheckBusinessResult(result);
            if (success)
            {
                // Only the dictionary's values are loaded; the OperationPriceKey keys are dropped.
                CurrentEntities.LoadFrom(result.Value.Values.ToList());
            }
            return success;
        }

        /// <summary>
        /// Set after the first LoadFilter, so the filter is built once per module from the
        /// constructor and later calls do nothing.
        /// </summary>
        private bool _isFilterLoaded;

        /// <summary>
        /// Charge le filtre
        /// </summary>
        public void LoadBusinessFilterModule()
        {
            if (!_isFilterLoaded)
            {
                BusinessFilterModule.LoadFilter();
                _isFilterLoaded = true;
            }
        }

        /// <summary>
        /// Requests all cost kinds at AggregateRoot level through a LoadingListManager tied to this
        /// module, and returns the outcome in a new BusinessResult for LoadData to merge.
        /// </summary>
        private BusinessResult InitializeLookupOperationPrices()
        {
            var businessResult = new BusinessResult();
            var manager = new LoadingListManager<OperationPrice>();
            manager.GetEntities(new LookupOperationCostKindFilter() { LoadingLevel = LoadingLevel.AggregateRoot });
            manager.LoadEntities(this, out BusinessResult result);
            businessResult.Merge(result);
            return businessResult;
        }
    }
}

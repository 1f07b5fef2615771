/*
 * Holds the filter for the supply stock and price list: the user's saved stock filter settings,
 * the shared opening filter (default filter settings) and the supply categories the user's rights
 * allow. LoadFilter builds the entity from the default filter module and the settings service,
 * then fills in rights-based categories, and ClearFilter reloads the saved settings. SaveFilter
 * writes them back only after they validate. Changes to the opening filter arrive through the
 * FilterChanged event of DefaultFilterSettingsModule and refresh the harvest year label. The
 * supply kind lookup is set up by a handler that applies the saved selection, the rights-based
 * categories and the farm groups.
 */
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using StockPriceSupplyFilterView = Lanlavik.PV.Core.Economic.Supply.StockPriceSupplyBusinessFilter.StockPriceSupplyFilterView;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    ///     Module de gestion de filtre control pour la liste de stock de supply
    /// </summary>
    public class StockPriceSupplyBusinessFilterModule : UIItemModule<StockPriceSupplyFilter, StockPriceSupplyFilterView>,
        Core.BusinessFilter.IBusinessFilterModule
    {
        /// <summary>
        /// Year number of the current harvest year as invariant text; CheckBoxLabelHarvestYear is
        /// built from it.
        /// </summary>
        private string _changeCurrentHarvestYearLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref="StockPriceSupplyBusinessFilterModule" /> class.
        /// </summary>
        public StockPriceSupplyBusinessFilterModule() : base(UIModuleBaseOptions.NotNotifyEditing,
            UIModuleBaseOptions.ReadOnly)
        {
            // Hooks the supply kind lookup of the SupplyKinds field so each of its loads is set up
            // by the handler below.
            LookupSupplyKindModule.LookupEvents[StockPriceSupplyBusinessFilter.StockPriceSupplyFilterSettingsView.SupplyKindsProperty].Initialize +=
                StockPriceSupplyBusinessFilterModule_Initialize;
            // The opening filter module is created here, and its FilterChanged event is wired at
            // once so later changes reach DefaultFilterSettingsChanged.
            DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule(null);
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
        }

        /// <summary>
        ///     Module associé
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        private void DefaultFilterSettingsModule_FilterChanged(object sender,
            DefaultFilterSettingsChangedEventArgs e)
        {
            // Forwards only the changed settings; the entity and the label are updated there.
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        /// <summary>
        ///     Module principal
        /// </summary>
        public UIEntityForm.IPVModule HostModule { get; set; }

        /// <summary>
        ///     Indique que la vue est ouverte
        /// </summary>
        public override bool IsAlive
        {
            // HostModule must be an InputStockPriceSupplyModule; the view counts as open exactly
            // as long as that host is alive.
            get { return (HostModule as InputStockPriceSupplyModule).IsAlive; }
        }

        /// <summary>
        ///     Label de la checkbox
        /// </summary>
        public string CheckBoxLabelHarvestYear
        {
            get
            {
                // Passes the resource key together with the current year text to GetString, so the
                // text follows ChangeCurrentHarvestYearLabel.
                return ApplicationResources.Instance.GetString(
                    "Core.Economic.Supply.StockPriceSupplyBusinessFilterForm.CheckBoxLabelHarvestYear",
                    _changeCurrentHarvestYearLabel);
            }
        }

        /// <summary>
        ///     Libellé de la changement de l'année de récolte courante
        /// </summary>
        public string ChangeCurrentHarvestYearLabel
        {
            get { return _changeCurrentHarvestYearLabel; }
            set
            {
                _changeCurrentHarvestYearLabel = value;
                // CheckBoxLabelHarvestYear has no field of its own, so its change is raised here;
                // without it a bound checkbox would keep the old year.
                RaisePropertyChanged("CheckBoxLabelHarvestYear");
            }
        }

        private void StockPriceSupplyBusinessFilterModule_Initialize(object sender,
            InitializeLookupModuleEventArgs<LookupSupplyKindFilter> e)
        {
            // A search in the lookup runs as a filtered list on the criteria text. An opening from
            // the screen instead loads only the saved supply kind keys, and if SupplyKinds is null
            // no keys are set.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FilteredList;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.UserInterface)
            {
                e.Params.LoadingLevel = LoadingLevel.ListOfSelected;
                if (CurrentEntity.StockPriceSupplyFilterSettings.SupplyKinds != null)
                    e.Params.SelectedKeys =
                        new System.Collections.Generic.HashSet<int>(
                            CurrentEntity.StockPriceSupplyFilterSettings.SupplyKinds);
            }

            // All four "only used" flags are cleared first, so only the rights checked below can
            // turn them back on.
            e.Params.OnlyUsedSupplyKindsInPhyto = false;
            e.Params.OnlyUsedSupplyKindsInFertilizer = false;
            e.Params.OnlyUsedSupplyKindsInOtherSupply = false;
            e.Params.OnlyUsedSupplyKindsInSeed = false;
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "44"))
            {
                // This branch assigns rather than ORs, so when it runs Phyto becomes the starting
                // value; the later branches OR onto whatever value is present.
                e.Params.SupplyCategories = SupplyCategories.Phyto;
                e.Params.OnlyUsedSupplyKindsInPhyto = true;
            }

            // Either right code is enough to add the category. For example, with "44" and "41"
            // present the result is Phyto | Fertilizer, with the Phyto and Fertilizer flags true.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "41") ||
                !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                    "42"))
            {
                e.Params.SupplyCategories = e.Params.SupplyCategories | SupplyCategories.Fertilizer;
                e.Params.OnlyUsedSupplyKindsInFertilizer = true;
            }

            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "43") ||
                !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                    "45"))
            {
                e.Params.SupplyCategories = e.Params.SupplyCategories | SupplyCategories.Seed;
                e.Params.OnlyUsedSupplyKindsInSeed = true;
            }

            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "111") ||
                !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                    "112"))
            {
                e.Params.SupplyCategories = e.Params.SupplyCategories | SupplyCategories.SupplyOther;
                e.Params.OnlyUsedSupplyKindsInOtherSupply = true;
            }

            // ToList gives the lookup its own copy of the opening filter's farm groups.
            e.Params.FarmGroupIds = CurrentEntity.DefaultFilterSettings.FarmGroupIds.ToList();
        }

        /// <summary>
        ///     Mode de vue (arborescence ou mono parcelle)
        /// </summary>
        public DisplayDataMode CurrentDisplayDataMode { get; set; }

        /// <summary>
        ///     Méthode de réaction de la modification de filtre d'ouverture
        /// </summary>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            // The harvest year is read back through CurrentItem after the new settings are stored.
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
            ModifiedHarvestYear(CurrentItem.DefaultFilterSettings.HarvestYearId);
        }

        /// <summary>
        ///     Méthode de chargement du filtre
        /// </summary>
        public void LoadFilter()
        {
            BusinessResult businessResult;
            // The opening filter comes from DefaultFilterSettingsModule and the stock settings
            // from the settings service; the load result is kept for the end.
            var business = new StockPriceSupplyFilter
            {
                DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity,
                StockPriceSupplyFilterSettings =
                    ServiceProviderHelper<ISettingsService>.Instance.LoadStockFilter(
                        PVContextLevel.OtherApplicationContext, out businessResult)
            };

            // Categories and NeedPrice are filled before the entity is assigned, so CurrentEntity
            // is never seen without them.
            InitFromRight(business);
            CurrentEntity = business;
            // The label is refreshed before the load result is handed to ThrowBusinessResult, so
            // it is already current whatever that call does.
            ModifiedHarvestYear(CurrentItem.DefaultFilterSettings.HarvestYearId);
            ThrowBusinessResult(businessResult);
        }


        /// <summary>
        ///     Initialise les catégories dispos pour stock' 'price supply
        /// </summary>
        /// <param name="stockFilter"></param>
        public static void InitFromRight(StockPriceSupplyFilter stockFilter)
        {
            // Static, so any caller can apply the rights to a filter without a module. NeedPrice
            // depends on right code "143" alone. Categories starts as a new list, and each granted
            // right adds one category and data kind pair in the order checked. With only "112" and
            // "44", the calls are SupplyOther/Specific and then Phyto/Standard.
            stockFilter.NeedPrice =
                !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                    "143");
            stockFilter.Categories = new System.Collections.Generic.List<Category>();
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "111"))
            {
                stockFilter.Add(SupplyCategories.SupplyOther, SupplyDataKinds.Standard);
            }

            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "112"))
            {
                stockFilter.Add(SupplyCategories.SupplyOther, SupplyDataKinds.Specific);
            }


            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "42"))
            {
                stockFilter.Add(SupplyCategories.Fertilizer, SupplyDataKinds.Standard);
            }


            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "41"))
            {
                stockFilter.Add(SupplyCategories.Fertilizer, SupplyDataKinds.Specific);
            }

            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "45"))
            {
                stockFilter.Add(SupplyCategories.Seed, SupplyDataKinds.Standard);
            }

            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "43"))
            {
                stockFilter.Add(SupplyCategories.Seed, SupplyDataKinds.Specific);
            }

            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance,
                "44"))
            {
                // Phyto has only a standard entry; no right here adds Phyto with Specific.
                stockFilter.Add(SupplyCategories.Phyto, SupplyDataKinds.Standard);
            }
        }

        private void ModifiedHarvestYear(System.Guid harvestYearId)
        {
            // Resolves the id through the harvest year lookup provider to get the year number.
            var harvestYear = InstanceFor<LookupHarvestYearDataProvider>
                    (LookupHarvestYearDataProvider.ApplicationDescription)
                .GetEntity(harvestYearId);
            // The label is set only when the text differs, so the property change for the checkbox
            // is raised only on a real change. For example, YearId 7 becomes "7", and a second
            // call with the same year does nothing.
            if (ChangeCurrentHarvestYearLabel != harvestYear.YearId.ToString(CultureInfo.InvariantCulture))
            {
                ChangeCurrentHarvestYearLabel = harvestYear.YearId.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        ///     Méthode de sauvegarde du filtre
        /// </summary>
        public void SaveFilter()
        {
            // Validation uses the current culture. If it fails, nothing is saved and the method
            // returns without raising anything.
            if (CurrentItem.StockPriceSupplyFilterSettings.Validate(CultureInfo.CurrentCulture))
            {
                BusinessResult businessResult;
                // What is saved is the settings of CurrentItem.UpdatingEntity, under the same
                // context level used for loading.
                ServiceProviderHelper<ISettingsService>.Instance.SaveStockFilter(
                    CurrentItem.UpdatingEntity.StockPriceSupplyFilterSettings, PVContextLevel.OtherApplicationContext,
                    out businessResult);
                // The result goes to ThrowBusinessResult only when it holds violations.
                if (businessResult.HasViolations())
                {
                    ThrowBusinessResult(businessResult);
                }
            }
        }

        /// <summary>
        ///     Méthode de réinitialisation du filtre
        /// </summary>
        public void ClearFilter()
        {
            BusinessResult businessResult;
            // Replaces only the stock settings with the saved ones from the service; the opening
            // filter, the categories and NeedPrice stay as they are.
            CurrentEntity.StockPriceSupplyFilterSettings =
                ServiceProviderHelper<ISettingsService>.Instance.LoadStockFilter(
                    PVContextLevel.OtherApplicationContext, out businessResult);

            // As in SaveFilter, the result reaches ThrowBusinessResult only when it holds
            // violations.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }
    }
}

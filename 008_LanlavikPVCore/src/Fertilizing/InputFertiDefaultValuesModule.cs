/*
 * Manages the fertilizing default-value rows, one per level-2 region code, in a module that saves
 * item by item. The constructor wires the lookup initializers and the property events. Changing a
 * row's region code drops a soil kind that the new region does not offer and reloads the reference
 * rainfall figures for that code. New rows get defaults for the current harvest year and the
 * solution country code, which is read once in the static constructor. LoadData fills the rows
 * from the service and then loads the lookup lists they reference in one batch. Saving sends
 * pending deletions first, or else adds or updates the current row.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.Methanation;
using Lanlavik.PV.Common.Localization;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Fertilizing.Methanation;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Data;using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Fertilizing.InputFertiDefaultValues;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.PV.Core.Fertilizing
{
    public class InputFertiDefaultValuesModule : PVModule<FertiDefaultValues, FertiDefaultValuesView>
    {
        #region Private static properties

        /// <summary>
        /// Read once per process in the static constructor and shared by every instance; it feeds
        /// the region lookup, list loading and default-value creation.
        /// </summary>
        private static string _countryCodeIso;

        #endregion Private static properties

        #region Private properties

        private LookupSoilKindDataProvider _lookupSoilKindDataProvider;
        public LookupSoilKindDataProvider LookupSoilKindDataProvider
        {
            get
            {
                // Created on first access and reused afterwards, so repeated compatibility checks
                // share one provider.
                if (_lookupSoilKindDataProvider == null)
                {
                    _lookupSoilKindDataProvider = InstanceFor<LookupSoilKindDataProvider>();
                }
                return _lookupSoilKindDataProvider;
            }
        }
        #endregion Private properties

        #region Constructor

        static InputFertiDefaultValuesModule()
        {
            _countryCodeIso = FunctionManagerClientHelper.GetSolutionCountryCode();
        }

        public InputFertiDefaultValuesModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            InitLookups();

            // On RegionLevel2CodeProperty qui est DefaultValue du tuple fertiDefaultValues
            // Ne pas mettre en nullable
            FertiDefaultValuesView.RegionLevel2CodeProperty.IsNullable = false;

            // Appelé dans le chgt de Dpt, si pas de val saisie dans WinUI, pas d'appel service
            FertiDefaultValuesView.RegionLevel2CodeProperty.Changed += RegionLevel2CodeProperty_Changed;
            FertiDefaultValuesView.FertiDefaultValuesViewInstance.SetDefaultValues += FertiDefaultValuesViewInstance_SetDefaultValues;

            // Every save of the module goes through Manager_SaveExecuted, which picks exactly one
            // of delete, add or update.
            Manager.SaveExecuted += Manager_SaveExecuted;

            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<FertiDefaultValuesView> e)
        {
            // Built without a service because only the confirmation text is needed here; the
            // deletion at save time builds a second manager with the service.
            var checker = new FertiDefaultValuesDeleteManager(this, null);

            e.Message = checker.GetDeleteRequestMessage(false);
        }

        private void FertiDefaultValuesViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<FertiDefaultValues, FertiDefaultValuesView> e)
        {
            // Each new row takes the harvest year from the current default filter settings and the
            // country code cached at type initialisation.
            FertiDefaultValuesRule.SetDefaultValues(e.NewEntity, PVContextManager.DefaultFilterSettings.HarvestYearId, _countryCodeIso);
        }
        #endregion Constructor

        #region Events

        private void InitLookups()
        {
            #region LookupRegionLevel2_Code
            // Each handler fills the lookup parameters just before the lookup loads, so the
            // filters reflect the rows as they are at that moment.
            LookupRegionLevel2Module.LookupEvents[FertiDefaultValuesView.RegionLevel2CodeProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LocationFilter>>(Initialize_LookupRegionLevel2_Code);
            #endregion LookupRegionLevel2_Code

            #region LookupSoilKind_Code
            LookupSoilKindModule.LookupEvents[FertiDefaultValuesView.SoilKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSoilKindFilter>>(Initialize_LookupSoilKind_SoilKind);
            #endregion LookupSoilKind_Code

            #region LookupNumberOfTiller
            LookupFertiListDataModule.LookupEvents[FertiDefaultValuesView.NumberOfTillersIdProperty].Initialize += InputFertiDefaultValuesModule_Initialize;
            #endregion LookupNumberOfTiller
        }

        /// <summary>
        /// Collects the region code of every row as already used, and passes the current row's own
        /// code separately. For example, with rows "A" and "B" and the current row on "B", the used
        /// codes are {A, B} and CurrentRegionLevel2 is [B].
        /// </summary>
        private void Initialize_LookupRegionLevel2_Code(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            var filter = new LookupRegionLevel2Filter();
            foreach (var fertiDefaultValuesView in CurrentItems)
            {
                filter.RegionLevel2CodesAlreadyUsed.Add(fertiDefaultValuesView.RegionLevel2Code);
            }

            // The null-conditional covers the case with no current row; an empty code also leaves
            // CurrentRegionLevel2 unset.
            if (!string.IsNullOrEmpty(CurrentItems.CurrentItem?.RegionLevel2Code))
            {
                filter.CurrentRegionLevel2 = new List<string>() { CurrentItems.CurrentItem.RegionLevel2Code };
            }

            e.Params.CustomFilter = filter;
            e.Params.CountryCodeISO = _countryCodeIso;
        }

        /// <summary>
        /// Limits the tiller-count lookup to nitrogen-diagnostic list data. Typed criteria switch
        /// it to filtered loading with the criteria as text, and opening it without criteria
        /// preloads the data. Any other trigger leaves the loading level untouched.
        /// </summary>
        private void InputFertiDefaultValuesModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFertiListDataFilter> e)
        {
            e.Params.FertiListDataKinds = new List<FertiListDataKind>() { FertiListDataKind.FertiNitrogenDiagnostic };

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Show)
            {
                e.Params.LoadingLevel = LoadingLevel.PreLoading;
            }
        }

        private void Initialize_LookupSoilKind_SoilKind(object sender, InitializeLookupModuleEventArgs<LookupSoilKindFilter> e)
        {
            // Offers shared and specific soil kinds for the current row's region; the region is
            // null when there is no current row.
            e.Params.DataKinds = Common.DataKinds.Shared | Common.DataKinds.Specific;
            e.Params.RegionLevel2Code = CurrentItems.CurrentItem?.RegionLevel2Code;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Show)
            {
                e.Params.LoadingLevel = LoadingLevel.PreLoading;
                if (CurrentItems.CurrentItem != null)
                {
                    if (CurrentItems.CurrentItem.SoilKindId.HasValue)
                    {
                        // On show, the row's existing soil kind is passed as the selected key into
                        // the preloaded list.
                        e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.SoilKindId.Value };
                    }
                }
            }
        }

        /// <summary>
        /// Compatibility is checked only when a non-empty code is replaced, so a first assignment
        /// keeps any soil kind already set. For example, if a row with soil kind S moves from
        /// region "X" to "Y" and S is not among Y's soil kinds, SoilKindId becomes null.
        /// </summary>
        private void RegionLevel2CodeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiDefaultValues, FertiDefaultValuesView, string> e)
        {
            if (!string.IsNullOrEmpty(e.OldValue))
            {
                if (e.EntityView.SoilKindId.HasValue)
                {
                    if (!CheckSoilKindCompatibility(e.EntityView.SoilKindId.Value, e.CurrentValue))
                    {
                        e.EntityView.SoilKindId = null;
                    }
                }
            }

            // Rainfall is reloaded on any real change, including the first assignment, but not
            // when the same value is set again.
            if (e.OldValue != e.CurrentValue)
            {
                GetReferenceWeatherDatas(e.EntityView.Pluvio, e.CurrentValue);
            }
        }
        #endregion

        /// <summary>
        /// Preloads the shared and specific soil kinds for the region and returns true only if the
        /// call passes the check, returns items and one of those items has the given id. A failed
        /// call or an empty list gives false, which clears the soil kind in
        /// RegionLevel2CodeProperty_Changed.
        /// </summary>
        internal bool CheckSoilKindCompatibility(Guid soilKindId, string regionLevel2Code)
        {
            var filter2 = new LookupSoilKindFilter() { RegionLevel2Code = regionLevel2Code };
            filter2.DataKinds = Common.DataKinds.Shared | Common.DataKinds.Specific;
            filter2.LoadingLevel = LoadingLevel.PreLoading;
            var filter = filter2;
            var resultConversion = LookupSoilKindDataProvider.GetEntities(filter);
            if (CheckBusinessResult(resultConversion) && resultConversion.Value.IsNotNullOrEmpty())
            {
                if (resultConversion.Value.Select(item => item.Id).Contains(soilKindId))
                {
                    return true;
                }
            }
            return false;
        }

        internal void GetReferenceWeatherDatas(FertiPlotPluvioView pluvioView, string departmentCode)
        {
            // BeginEdit is called before the service call; the monthly fields are written only
            // when the result passes the check and holds a value.
            pluvioView.BeginEdit();
            BusinessResult<FertiPlotPluvio> result = InstanceOf<IFertiDefaultValuesService>().GetReferenceWeatherDatas(departmentCode);
            if (CheckBusinessResult(result))
            {
                if (result.Value != null)
                {
                    // set plu precedent
                    pluvioView.PluvioAugust = result.Value.PluvioAugust;
                    pluvioView.PluvioSeptember = result.Value.PluvioSeptember;
                    pluvioView.PluvioOctober = result.Value.PluvioOctober;
                    pluvioView.PluvioNovember = result.Value.PluvioNovember;
                    pluvioView.PluvioDecember = result.Value.PluvioDecember;
                    pluvioView.PluvioJanuary = result.Value.PluvioJanuary;
                    pluvioView.PluvioFebruary = result.Value.PluvioFebruary;
                    pluvioView.PluvioMarch = result.Value.PluvioMarch;
                    pluvioView.PluvioApril = result.Value.PluvioApril;
                    pluvioView.PluvioMay = result.Value.PluvioMay;
                    pluvioView.PluvioJune = result.Value.PluvioJune;
                    pluvioView.PluvioJuly = result.Value.PluvioJuly;
                    // The yearly total is copied as the service returns it and is not recomputed
                    // from the months.
                    pluvioView.PluvioYear = result.Value.PluvioYear;
                }
            }
        }

        /// <summary>
        /// Only one branch runs per save, and pending deletions come first. When deletions exist,
        /// an added or edited current row is not sent in the same pass.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            #region Declarations

            BusinessResult deleteResult;
            BusinessResult result;
            #endregion

            // STEP N°1 : Tentative de sauvegarde des entités marquées comme étant supprimées
            if (DeletedEntities.Count > 0)
            {
                var checker = new FertiDefaultValuesDeleteManager(this, InstanceOf<IFertiDefaultValuesService>());
                deleteResult = checker.TryDeleteEntities();
                // The delete result is only checked, and nothing else is done with it.
                CheckBusinessResult(deleteResult);
            }
            else if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsAdded)
            {
                // A row flagged IsAdded goes to Add, wrapped in a one-item collection; any other
                // current row goes to Update.
                result = ServiceProviderHelper<IFertiDefaultValuesService>.Instance.Add(new FertiDefaultValuesCollection(CurrentItems.CurrentItem.Entity));
                CheckBusinessResult(result);
            }
            else if (CurrentItems.CurrentItem != null)
            {
                // This branch runs only when there is a current item. It updates only the current
                // item's entity, wrapped in a one-item collection.
                result = ServiceProviderHelper<IFertiDefaultValuesService>.Instance.Update(new FertiDefaultValuesCollection(CurrentItems.CurrentItem.Entity));
                CheckBusinessResult(result);
            }
        }

        /// <summary>
        /// The filter carries the global default filter settings. The rows are replaced only when
        /// the result passes the check and is non-null, and the lookup lists are loaded only in
        /// that case.
        /// </summary>
        public void LoadData()
        {
            FertiDefaultValuesFilter filter = new FertiDefaultValuesFilter()
            {
                DefaultFilterSettings = PVContextManager.DefaultFilterSettings,
            };

            BusinessResult<FertiDefaultValuesCollection> result = InstanceOf<IFertiDefaultValuesService>().Load(filter);
            if (CheckBusinessResult(result) && result.Value != null)
            {
                CurrentEntities.LoadFrom(result.Value);
                LoadLists();
            }
        }

        /// <summary>
        /// Queues several requests on one manager and loads them together: all regions for the
        /// country, and only the shared and specific soil kinds that the rows reference.
        /// Nitrogen-diagnostic list data is added only when some row has a tiller count. If no row
        /// has a soil kind, the id set is empty.
        /// </summary>
        private void LoadLists()
        {
            var lmngr = new LoadingListManager<FertiDefaultValues>();
            lmngr.GetEntities(new RegionLevel2Filter { LoadingLevel = LoadingLevel.PreLoading, CountryCodeISO = _countryCodeIso });
            lmngr.GetEntities(new LookupSoilKindFilter { IdsToLoad = new HashSet<Guid>(CurrentEntities.Where(fdv => fdv.SoilKindId.HasValue).Select(fdv => fdv.SoilKindId.Value)), LoadingLevel = LoadingLevel.FilteredList, DataKinds = Common.DataKinds.Shared | Common.DataKinds.Specific });
            if (CurrentEntities.Any(fdv => !fdv.NumberOfTillersId.IsNullOrEmpty()))
            {
                lmngr.GetEntities(new LookupFertiListDataFilter { LoadingLevel = LoadingLevel.PreLoading, FertiListDataKinds = new List<FertiListDataKind>() { FertiListDataKind.FertiNitrogenDiagnostic } });
            }
            // The loaded lists are delivered to this module, and the batch outcome is checked
            // once.
            CheckBusinessResult(lmngr.LoadEntities(this));
        }
    }
}

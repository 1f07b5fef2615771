/*
 * Loads the previous harvest year's fertilizing plots with their actions so the user can pick
 * earlier actions to take over, then collects the picked ones when the dialog is confirmed.
 * LoadData queries the ferti service and queues crop, supply, islet and surface-unit lookups on a
 * LoadingListManager. It then sorts each plot's actions by start date and loads the plots into
 * CurrentEntities. Changing the current item checks all of its actions, and previewing Ok rebuilds
 * SelectedActions from the current item's checked actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Fertilizing
{
    public class RetakePreviousIntakeModule : RetakeIntakeModule<Lanlavik.PV.Common.Fertilizing.FertiPlot, Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView>
    {
        public RetakePreviousIntakeModule()
        {
            // Both handlers stay attached for the module's lifetime; the selection logic below
            // depends on them firing.
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;
            this.Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;
        }

        private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
        {
            // Reset on every previewed command, so any command other than Ok leaves
            // SelectedActions empty.
            this.SelectedActions = new ActionCollection();

            if (e.Command.Equals(UICommands.Ok))
            {
                if (this.CurrentItems?.CurrentItem?.Actions != null)
                {
                    // Only the current item's actions whose IsSelected equals true are taken, and
                    // their underlying Entity objects are stored rather than the view wrappers.
                    this.SelectedActions.AddRange(this.CurrentItems.CurrentItem.Actions.Where(a => a.IsSelected == true).Select(a => a.Entity));
                }
            }
        }

        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotView> e)
        {
            // Runs each time the current item changes, so actions the user unchecked are checked
            // again when that item becomes current once more.
            if (this.CurrentItems?.CurrentItem?.Actions != null && this.CurrentItems.CurrentItem.Actions.Count > 0)
            {
                //Ensemble des résultats doivent être cochés par défaut: on coche tous les Action de l'onglet 5b (Historique des interventions pour l'action courante)
                foreach (var action in this.CurrentItems.CurrentItem.Actions)
                {
                    action.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Null until the first command is previewed; afterwards a fresh collection that is filled
        /// only on Ok.
        /// </summary>
        public Lanlavik.PV.Common.Action.ActionCollection SelectedActions { get; private set; }

        public string InstructionMessage
        {
            get
            {
                if (this._currentHarvestYear != null)
                {
                    // The message receives the year before the current one, e.g. a YearId of 10 is
                    // formatted as 9.
                    return Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.RetakePreviousFertiActionMessage", this._currentHarvestYear.YearId - 1);
                }

                // Stays empty until LoadData has stored the current harvest year.
                return string.Empty;
            }
        }

        private Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear _currentHarvestYear;

        /// <summary>
        /// previousAdvice.HarvestYearId must have a value, because .Value throws
        /// InvalidOperationException on an empty nullable.
        /// </summary>
        public BusinessResult LoadData(Lanlavik.PV.Common.Advice.Advice previousAdvice, Lanlavik.PV.Common.Settings.DefaultFilterSettings defaultFilter, Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear currentHarvestYear)
        {
            FertiPlotFilter fertiPlotFilter = new FertiPlotFilter();
            fertiPlotFilter.IsFertiPlotCreating = false;

            // Plots are queried for the previous advice's harvest year but for the caller's farms
            // and farm groups.
            fertiPlotFilter.DefaultFilterSettings = new DefaultFilterSettings()
            {
                 HarvestYearId = previousAdvice.HarvestYearId.Value,
                  FarmIds = defaultFilter.FarmIds,
                FarmGroupIds = defaultFilter.FarmGroupIds
            };
            
            fertiPlotFilter.LoadingLevel = LoadingLevel.COMMON;
            fertiPlotFilter.FertiPlotInfoLevels = FertiPlotInfoLevels.FERTIPLOTDESCRIPTION| FertiPlotInfoLevels.FERTIPLOTDESCRIPTIONEXPLOITFARM| FertiPlotInfoLevels.FERTIPLOTDESCRIPTIONISLET | FertiPlotInfoLevels.FERTIPLOTDESCRIPTIONCROPS | FertiPlotInfoLevels.ACTIONS;


            BusinessResult getEntityResult;
            FertiPlotCollection fertiPlots = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.Fertilizing.IFertiService>.Instance.GetFertiPlots(fertiPlotFilter, out getEntityResult);

            // A failed service call is returned as is and nothing is loaded.
            if (!this.CheckBusinessResult(getEntityResult))
            {
                return getEntityResult;
            }

            // An empty result is not an error: a warning is added and CurrentEntities is left
            // untouched.
            if (fertiPlots.Count <= 0)
            {
                getEntityResult.AddWarning(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.SavingError, "Core.Fertilizing.InputFertiForm.NoPreviousAdvice");
                return getEntityResult;
            }


            // ON DELEGUE LE CHARGEMENT DES DONNEES D'AUTRES MODULES
            // ON COMMENCE PAR CHARGER LES DONNEES DANS DES OBJETS LOOKUPS AUXILIAIRES

            LoadingListManager loadingLooksContext = new LoadingListManager(this);
            List<FertiPlot> fertiPlotList = fertiPlots;


            //CROPS
            HashSet<Guid> cropIdsHashset = new HashSet<Guid>(fertiPlotList.SelectMany(item => FertilizingHelper.GetCropsIds(item.FertiPlotDescription, PlotCropInfoLevels.CROPDESCRIPTION)));
            // Each lookup is queued only when there are ids to load, so no empty-id request
            // reaches the loader.
            if (cropIdsHashset.Any())
            {
                loadingLooksContext.GetEntities(new LookupCropFilter()
                {
                        IdsToLoad = cropIdsHashset,
                            DataKinds = DataKinds.COMMON,
                                LoadingLevel = LoadingLevel.REF,
                                    CropInfoLevels = LookupCropInfoLevels.CROPDESCRIPTION
                });
            }


            //SUPPLIES
            HashSet<Guid> supplyIdsHashset = new HashSet<Guid>
                (
                    fertiPlotList
                        .SelectMany(x => x.Actions)
                        .SelectMany(y => y.ActionSupplies)
                        .Select(w => w.ProdFactId)
                        .Distinct()
                );
            // Supply ids come from every supply of every action of all plots, and the lookup is
            // restricted to the fertilizer category.
            if (supplyIdsHashset.Count > 0)
            {
                loadingLooksContext.GetEntities(new LookupSupplyFilter()
                {
                        IdsToLoad = supplyIdsHashset,
                            DataKinds = DataKinds.COMMON,
                                LoadingLevel = LoadingLevel.REF,
                                    SupplyCategories = SupplyCategories.FERTILIZER
                });


            }
            

            //ISLETS
            HashSet<Guid> isletsHashset = new HashSet<Guid>(fertiPlotList.Where(item => !item.FertiPlotDescription.IsletId.IsNullOrEmpty()).Select(fP => fP.FertiPlotDescription.IsletId.Value));
            // Only plots that carry an islet id contribute; the islet lookup falls back to the
            // plots' own farm ids when the default filter names no farms.
            if (isletsHashset.Any())
            {
                loadingLooksContext.GetEntities(new LookupIsletFilter
                {
                        IdsToLoad = isletsHashset,
                            LoadingLevel = LoadingLevel.REF,
                                HarvestYearId = fertiPlotFilter.DefaultFilterSettings.HarvestYearId,
                                    FarmIds = fertiPlotFilter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty() ? fertiPlotFilter.DefaultFilterSettings.FarmIds : fertiPlotList.Select(item => item.FertiPlotDescription.FarmId).ToList()
                });
            }

            //UNITS
            loadingLooksContext.GetEntities(new LookupUnitFilter()
            {
                    UnitUsageKinds = UnitUsageKinds.FOR_SURFACE,
                        UnitVisibility = UnitVisibilityKind.VISIBLE,
                            UnitKinds = UnitKinds.NONE,
                                LoadingLevel = LoadingLevel.COMMON
            });

            // Executes all queued lookups and replaces getEntityResult, so the check further down
            // judges the lookup load, not the earlier service call.
            loadingLooksContext.LoadEntities(this,out getEntityResult);


            // Stored before the lookup result is checked, so InstructionMessage has its year even
            // when loading fails below.
            this._currentHarvestYear = currentHarvestYear;

            




            foreach (var fertiPlot in fertiPlotList)
            {
                if (fertiPlot.Actions.IsNotNullOrEmpty())
                {
                    // Replaces the collection with actions in ascending start date; OrderBy is
                    // stable, so equal dates keep their service order.
                    fertiPlot.Actions = new ActionCollection(fertiPlot.Actions.OrderBy(item => item.ActionDescription.StartingDate));
                }
            }




            if (!this.CheckBusinessResult(getEntityResult))
            {
                return getEntityResult;
            }

            // Reached only when the lookups loaded, so the plots are shown with their lookup data
            // in place.
            this.CurrentEntities.LoadFrom(fertiPlots);
            
            


            return getEntityResult;

        }
    }
}

/*
 * Runs a check pass over the cahier. It loads the actions matching DefaultFilterSettings, along
 * with the supplies they reference, and passes both through CuadernoActionRule.ApplySiexIdTest
 * before saving only the cahier-related action data. It then loads the plots on a connection it
 * opens itself, passes them through CuadernoPlotRule.ApplySiexIdTest and saves them. All steps
 * write into the one BR result, so an error in the action phase also stops the plot rules from
 * being applied. A warning with the counts is added at the end.
 */
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action.CuadernoAction;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Core.Supply;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Action.Cuaderno
{
    /// <summary>
    /// Matrice pour effectuer des tests sur le cahier au travers des <see cref="CuadernoPlotRule"/> et <see cref="CuadernoActionRule"/> et étudier les exceptions non gérées. 
    /// </summary>
    public class CuadernoActionTestDal
    {
        #region Matrice pour test

        /// <summary>
        /// Chargement les <see cref="Action"/> et <see cref="Plot"/> avec les attributs SIEX pour les passer dans <see cref="CuadernoPlotRule"/> et <see cref="CuadernoActionRule"/>. 
        /// </summary>
        public void Execute()
        {
            // RespectThreshold is false, so the load is not limited by the filter's threshold. The
            // same filter is passed again to UpdateActions below.
            var actionFilter = new ActionFilter()
            {
                DefaultFilterSettings = DefaultFilterSettings,
                RespectThreshold = false
            };
            ActionInfoLevels actionInfoLevels = ActionInfoLevels.Main | ActionInfoLevels.Additional | ActionInfoLevels.Support;

            ActionCollection actions = new ActionDalService().LoadActionsWithDependencies
                (
                    null,
                    LoadingLevel.Complete,
                    actionInfoLevels,
                    actionFilter,
                    null,
                    BR
                );

            // The supply load and the rule run only when the action load succeeded and returned at
            // least one action.
            if (BR?.IsSuccess == true && actions?.Count > 0)
            {
                // Collects the supply ProdFactIds once each. Actions whose ActionSupplies is null
                // or empty add nothing. For example, two actions that both use supply S give a set
                // holding only S.
                HashSet<Guid> prodFactSupplyIds = new HashSet<Guid>(actions.Where(item => item.ActionSupplies is not null && item.ActionSupplies.Any()).SelectMany(item => item.ActionSupplies).Select(item => item.ProdFactId));

                var loadSupplyService = new LoadSupplyService();
                var supplyFilter = new LookupSupplyFilter
                {
                    IdsToLoad = prodFactSupplyIds,
                    LoadingLevel = LoadingLevel.Basic,
                    DataKinds = DataKinds.Main,
                    SupplyCategories = SupplyCategories.Amendments | SupplyCategories.Fertilizers | SupplyCategories.PlantProtection | SupplyCategories.Substrate
                };
                var supplies = loadSupplyService.LoadSupplies(supplyFilter, null, null);
                // Merging folds any supply-load error into BR, so the success check below also
                // guards against a failed supply load.
                BR.Merge(supplies);

                if (BR.IsSuccess)
                {
                    // The rule gets the loaded supplies, and the update then writes back only the
                    // cahier-related information.
                    CuadernoActionRule.ApplySiexIdTest(actions, supplies.Value);
                    new ActionDalService().UpdateActions
                        (
                            actions,
                            actionInfoLevels,
                            actionFilter,
                            null,
                            BR,
                            onlyCuadernoRelatedInfos: true
                        );
                }
            }

            // As for actions, the plot filter ignores the threshold and reuses
            // DefaultFilterSettings.
            var plotFilter = new PlotFilter
            {
                RespectThreshold = false
            };
            PlotInfoLevels plotInfoLevel = PlotInfoLevels.Additional | PlotInfoLevels.ProductionFactor;

            plotFilter.DefaultFilterSettings = DefaultFilterSettings;
            PlotCollection plots = new PlotCollection();

            // Loading and updating the plots share this one opened connection, which is disposed
            // after the update.
            using (var connect = new Connect())
            {
                connect.Open();
                new PlotDalService().Load(plotFilter, plotInfoLevel, plots, connect, BR);

                // Plots are loaded even after an earlier failure, but the rule and the update run
                // only if BR is still successful and plots were found.
                if (BR?.IsSuccess == true && plots?.Count > 0)
                {
                    CuadernoPlotRule.ApplySiexIdTest(plots);
                    BR.Merge(new PlotDalService().UpdatePlots(plotFilter, plots, null, Guid.Empty, plotInfoLevel, null, connect));
                }
            }
            // The summary is added whatever the outcome. Its arguments are the farm count from the
            // filter settings, the plot count and the action count.
            BR?.AddWarning
                (
                    BusinessErrorKinds.Empty,
                    "{0} exploitation(s) / 1 campagne : {1} parcelle(s) & {2} intervention(s) analysée(s)",
                    DefaultFilterSettings?.FarmIds?.Count,
                    plots?.Count,
                    actions?.Count
                );
        }
        #endregion

        #region Public data

        /// <summary>
        /// Résultat de traitement.
        /// </summary>
        public BusinessResult BR { get; } = new();
        /// <summary>
        /// Must be set before Execute. It feeds both the action filter and the plot filter.
        /// </summary>
        public DefaultFilterSettings? DefaultFilterSettings { get; set; }

        #endregion
    }
}

/*
 * Computes per-plot fertilizer coefficients for the supplies of an action, starting either from
 * plots or from fertiplots. Each public method first builds the action's plot list, reusing the
 * plots it is given and loading any missing ones by id. It then passes the filtered list to
 * FEDConverter.ConvertAction and searches FEDConverter.Result for engine data by plot, action and
 * fertilizer. For every plot and supply, it resets the coefficients when needed, copies the engine
 * outputs through SetActionCoefficient, and collects the entry.
 * InitializeLinkedCropDataDefaultValues separately seeds a fertiplot's description from its crop's
 * default yield and dates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.Converter;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing
{
    using Action = Lanlavik.PV.Common.Action;
    public partial class FertiService : ServiceBase, IFertiService
    {
        #region Private methods

        /// <summary>Initialiser les caractéristiques de la FertiPlot avec les données par défaut de la culture.</summary>
        /// <param name="fertiPlot">La fertiplot.</param>
        /// <param name="fertiEngineData">La fertiPlot engine data.</param>
        /// <param name="crop">La culture.</param>
        private static void InitializeLinkedCropDataDefaultValues(FertiPlot fertiPlot,
            FertiEngineData fertiEngineData, Crop crop)
        {
                // The yield objective and its unit are copied from the crop as they are, with no
                // conversion.
                fertiPlot.FertiPlotDescription.ObjectiveYield = crop.CropDescription.ObjectiveYield;
                fertiPlot.FertiPlotDescription.YieldUnitId = crop.CropDescription.YieldUnitId;
                // The crop's estimated sowing month and day are placed in the engine input's
                // harvest year. HarvestYear.Value is cast directly, so the harvest year must be
                // set. A missing crop date clears the fertiplot date rather than keeping an older
                // one.
                if (crop.CropDescription.EstimatedSowingDate != null)
                    fertiPlot.FertiPlotDescription.SowingDate = PlotRule.ConvertDate(
                        (int)fertiEngineData.FertiEngineDataIn.HarvestYear.Value,
                        crop.CropDescription.EstimatedSowingDate.Value.Month,
                        crop.CropDescription.EstimatedSowingDate.Value.Day);
                else
                    fertiPlot.FertiPlotDescription.SowingDate = null;
                if (crop.CropDescription.EstimatedHarvestDate != null)
                    fertiPlot.FertiPlotDescription.HarvestingDate =
                        PlotRule.ConvertDate((int)fertiEngineData.FertiEngineDataIn.HarvestYear.Value,
                            crop.CropDescription.EstimatedHarvestDate.Value.Month,
                            crop.CropDescription.EstimatedHarvestDate.Value.Day);
                else
                    fertiPlot.FertiPlotDescription.HarvestingDate = null;

                // If both dates fall in the harvest year and sowing comes after harvest, the
                // sowing belongs to the previous season. For example, month 10 sowing and month 7
                // harvest in year N become sowing in N-1. Nothing changes when either date is
                // null.
                if (fertiPlot.FertiPlotDescription.SowingDate != null && fertiPlot.FertiPlotDescription.HarvestingDate != null)
                    if (fertiPlot.FertiPlotDescription.SowingDate.Value.IsGreaterThan(fertiPlot.FertiPlotDescription.HarvestingDate))
                        fertiPlot.FertiPlotDescription.SowingDate = fertiPlot.FertiPlotDescription.SowingDate.Value.AddYears(-1);
            
            // The count of meadow destructions is reset to zero every time, whatever the crop.
            fertiPlot.FertiPlotDescription.MeadowDestrSince10Years = 0;
        }


        #endregion

        #region Public methods

        /// <summary> Obtenir les coefficient pour une action avec plot. </summary>
        public BusinessResult<ActionSupportSupplyCollection> GetUserActionCoefficients(Action.Action action,
            PlotCollection plots, LookupSupplyCollection lookupSupplies)
        { 
            // Only action and lookupSupplies are checked. A null or empty plots collection is
            // accepted, because LoadPlotByAction then loads every plot of the action.
            ParameterHelper.CheckNullParameter(action, "action");
            ParameterHelper.CheckNullParameter(lookupSupplies, "lookupSupplies");
            var businessResult =
                new BusinessResult<ActionSupportSupplyCollection>
                { Value = new ActionSupportSupplyCollection() };

            var getPlotsResult = LoadPlotByAction(action, plots);
            businessResult.Merge(getPlotsResult);

            // On a load failure, or when no plot is found, the result holds an empty collection
            // plus any merged messages.
            if (!businessResult.IsSuccess || getPlotsResult.Value.IsNullOrEmpty())
                return businessResult;
            // The filter keeps only plots listed in the action, since the load step also returns
            // every caller-supplied plot. This is a deferred LINQ query, so it is evaluated again
            // by ConvertAction and by the loop below.
            var localPlots = getPlotsResult.Value.Where(item => action.ActionPlots.Select(actionPlot => actionPlot.PlotId).Contains(item.Id));
            // ConvertAction fills FEDConverter.Result, which the loop reads later. Its result is
            // merged, but its success is not checked before the loop runs.
            businessResult.Merge(FEDConverter.ConvertAction(new PlotCollection(localPlots), action));
            // pour chaque parcelle 
            foreach (var localPlot in localPlots)
            {
                if (!action.ActionSupplies.IsNullOrEmpty())
                {
                    foreach (var actionSupply in action.ActionSupplies)
                    {
                        if (!actionSupply.ActionSupportProdFacts.IsNullOrEmpty())
                        {
                            // Only the first production-fact entry whose support matches the
                            // plot's support is used. Supplies with no entry for this support add
                            // nothing for this plot.
                            var actionSupportSupply = actionSupply.ActionSupportProdFacts.Find(item =>
                                item.SupportId.IsEqual(localPlot.PlotDescription.SupportId));
                            if (actionSupportSupply != null)
                            {
                                var lookupSupply =
                                    lookupSupplies.Find(item => item.Id.IsEqual(actionSupply.ProdFactId));

                                // A plot without a crop can never get computed coefficients, so
                                // its coefficients are reset with resetCoef true and the entry is
                                // still returned.
                                var resetCoef = localPlot.PlotCrop.CropId.IsNullOrEmpty();

                                // A change of nitrogen method also resets the coefficients, but
                                // with resetCoef false.
                                if (resetCoef || localPlot.PlotDescription.PlotNResult.HasMethodChanged)
                                    actionSupportSupply = ActionRule.ResetCoeffs(actionSupportSupply, action.ActionDescription.ActionStatusId,
                                        lookupSupply, resetCoef);

                                if (!localPlot.PlotCrop.CropId.IsNullOrEmpty())
                                {
                                    // Engine values are applied only when the plot's main formula
                                    // code allows coefficient computation. Otherwise the entry
                                    // keeps its existing or reset coefficients.
                                    if (ActionRule.CheckIsCoeffComputable(localPlot.PlotDescription.PlotNResult?.MainFormulaCode))
                                    {
                                        // Engine data must match this plot, this action and this
                                        // supply's fertilizer. When no match exists, the entry is
                                        // added without new coefficients.
                                        var fertiEngineData = FEDConverter.Result.Find(fed =>
                                        fed.PlotId == localPlot.Id && fed.FertiEngineDataIn.ActionId.Id.IsEqual(action.Id) &&
                                        fed.FertiEngineDataIn.FertilizerId.Id.IsEqual(actionSupply.ProdFactId));

                                        if (fertiEngineData != null)
                                        {
                                            businessResult.Merge(
                                            SetActionCoefficient(actionSupportSupply, action.ActionDescription.ActionStatusId,
                                                lookupSupply, fertiEngineData));
                                            // The first failing coefficient step ends processing.
                                            // Entries already added are returned with the error.
                                            if (!businessResult.IsSuccess)
                                                return businessResult;
                                        }
                                    }
                                }
                                // The entry is added once per plot and supply pair, whether it was
                                // recomputed, reset or left as it was.
                                businessResult.Value.Add(actionSupportSupply);
                            }
                        }
                    }
                }
            }
            // The engine trace is saved once, after all plots have been processed, and only on the
            // success path.
            CurrentFertiEngine.SaveFertiTrace(false);

            return businessResult;
        }
        
        /// <summary> Obtenir les coefficient pour une action avec FertiPlot. </summary>
        public BusinessResult<ActionSupportSupplyCollection> GetFertiActionCoefficients(Action.Action action,
           FertiPlotCollection fertiPlots, LookupSupplyCollection lookupSupplies)
        {
            // As for plots, a null or empty fertiPlots collection makes the loader fetch every
            // plot of the action.
            ParameterHelper.CheckNullParameter(action, "action");
            ParameterHelper.CheckNullParameter(lookupSupplies, "lookupSupplies");
            var businessResult =
                new BusinessResult<ActionSupportSupplyCollection>
                { Value = new ActionSupportSupplyCollection() };

            var getFertiPlotsResult = LoadFertiPlotsByAction(action, fertiPlots);
            businessResult.Merge(getFertiPlotsResult);

            if (!businessResult.IsSuccess || getFertiPlotsResult.Value.IsNullOrEmpty())
                return businessResult;
            // Fertiplots are matched to the action through their PlotId, not their own Id.
            var localFertiPlots = getFertiPlotsResult.Value.Where(item => action.ActionPlots.Select(actionPlot => actionPlot.PlotId).Contains(item.FertiPlotDescription.PlotId));
            businessResult.Merge(FEDConverter.ConvertAction(new FertiPlotCollection(localFertiPlots), action));

            // pour chaque fertiplot
            foreach (var localFertiPlot in localFertiPlots)
            {
                // A fertiplot without a main formula code contributes no entries at all. This
                // differs from the plot version, which still returns reset entries.
                if (!string.IsNullOrEmpty(localFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode) && !action.ActionSupplies.IsNullOrEmpty())
                {
                    foreach (var actionSupply in action.ActionSupplies)
                    {
                        if (!actionSupply.ActionSupportProdFacts.IsNullOrEmpty())
                        {
                            var actionSupportSupply = actionSupply.ActionSupportProdFacts.Find(item =>
                                item.SupportId.IsEqual(localFertiPlot.FertiPlotDescription.PlotSupportId));
                            if (actionSupportSupply != null)
                            {
                                var lookupSupply =
                                lookupSupplies.Find(item => item.Id.IsEqual(actionSupply.ProdFactId));

                                // Only a change of method triggers a reset here, always with
                                // resetCoef false. There is no check for a missing crop.
                                if (localFertiPlot.FertiPlotDescription.FertiPlotNResult.HasMethodChanged)
                                    actionSupportSupply = ActionRule.ResetCoeffs(actionSupportSupply, action.ActionDescription.ActionStatusId,
                                       lookupSupply, false);

                                if (ActionRule.CheckIsCoeffComputable(localFertiPlot.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode))
                                {
                                    // Engine data is matched on FertiPlotId, because ConvertAction
                                    // was given fertiplots.
                                    var fertiEngineData = FEDConverter.Result.Find(fed =>
                                    fed.FertiPlotId == localFertiPlot.Id && fed.FertiEngineDataIn.ActionId.Id.IsEqual(action.Id) &&
                                    fed.FertiEngineDataIn.FertilizerId.Id.IsEqual(actionSupply.ProdFactId));

                                    if (fertiEngineData != null)
                                    {
                                        businessResult.Merge(
                                        SetActionCoefficient(actionSupportSupply, action.ActionDescription.ActionStatusId,
                                            lookupSupply, fertiEngineData));
                                        if (!businessResult.IsSuccess)
                                            return businessResult;
                                    }
                                }
                                businessResult.Value.Add(actionSupportSupply);
                            }
                        }
                    }
                }

            }
            // As in the plot version, the trace is saved once at the end of a run with no failure.
            CurrentFertiEngine.SaveFertiTrace(false);

            return businessResult;
        }

        /// <summary> Load plot list by actions.  </summary>
        private static BusinessResult<PlotCollection> LoadPlotByAction(Action.Action action, PlotCollection plots)
        {
            var businessResult = new BusinessResult<PlotCollection> { Value = new PlotCollection() };
            // The HashSet removes duplicate plot ids coming from the action.
            var actionPlotsIds = new HashSet<Guid>(action.ActionPlots.Select(x => x.PlotId));
            if (plots.IsNotNullOrEmpty())
            {
                // Every supplied plot is added, including plots that are not in the action.
                // Callers filter them afterwards.
                businessResult.Value.AddRange(plots);
                // Ids already covered by a supplied plot are removed, so only the missing ones are
                // loaded.
                actionPlotsIds.RemoveWhere(id => plots.Select(x => x.Id).Contains(id));
            }
            if (actionPlotsIds.Any())
            {
                var plotFilter = new PlotFilter
                {
                    Ids = actionPlotsIds,
                    LoadingLevel = Common.LoadingLevel.SearchAndFill
                };

                // Missing plots are loaded with their description, crop and nitrogen result. The
                // calling method reads all three: SupportId, CropId and PlotNResult.
                var plotsResult = new InputPlotService().LoadPlots(plotFilter,
                   PlotInfoLevels.Description | PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotNitrogenResult, out _);
                businessResult.Merge(plotsResult);
                // Loaded plots are added only when the overall result is still successful. On
                // failure, the collection keeps just the supplied plots.
                if(businessResult.IsSuccess)
                    businessResult.Value.AddRange(plotsResult.Value);
            }
            return businessResult;
        }

        /// <summary> Load fertiPlot list by actions.  </summary>
        private BusinessResult<FertiPlotCollection> LoadFertiPlotsByAction(Action.Action action, FertiPlotCollection fertiPlots)
        {
            // Duplicate action plot ids collapse here, the same as in LoadPlotByAction.
            var actionPlotsIds = new HashSet<Guid>(action.ActionPlots.Select(actionPlot => actionPlot.PlotId));
            var businessResult = new BusinessResult<FertiPlotCollection> { Value = new FertiPlotCollection() };
            if (fertiPlots.IsNotNullOrEmpty())
            {
                businessResult.Value.AddRange(fertiPlots);
                // Supplied fertiplots cover action plots through FertiPlotDescription.PlotId.
                actionPlotsIds.RemoveWhere(plotId => fertiPlots.Select(item => item.FertiPlotDescription.PlotId).Contains(plotId));
            }
            if (actionPlotsIds.Any())
            {
                // Fertiplots are searched only in the action's harvest year and only for the
                // remaining plot ids. IsFertiPlotCreating is false.
                var fertiPlotFilter = new FertiPlotFilter
                {
                    IsFertiPlotCreating = false,
                    DefaultFilterSettings = new DefaultFilterSettings
                    {
                        HarvestYearId = action.ActionDescription.HarvestYearId
                    },
                    LoadingLevel = Common.LoadingLevel.SearchAndFill,
                    PlotIds = new HashSet<Guid>(actionPlotsIds),
                    FertiPlotInfoLevels = FertiPlotInfoLevels.Description | FertiPlotInfoLevels.PlotCrop
                };
                // Unlike the plot loader, this calls the instance method LoadFertiPlots, which is
                // why this method is not static.
                var fertiPlotsResult = LoadFertiPlots(fertiPlotFilter);
                businessResult.Merge(fertiPlotsResult);
                if(businessResult.IsSuccess)
                    businessResult.Value.AddRange(fertiPlotsResult.Value);
            }
            return businessResult;
        }

        /// <summary>
        ///  Set action coefficient. 
        /// </summary>
        private BusinessResult SetActionCoefficient(ActionSupportSupply actionSupportSupply, int actionStatus,
            LookupSupply lookupSupply, FertiEngineData fertiEngineData)
        {
            var businessResult = new BusinessResult();

            // Every element returned by GetAllFertiElements is visited. An element with no case
            // leaves the entry unchanged.
            foreach (FertiElements fertiElemnt in FertilizingHelper.GetAllFertiElements())
            {
                switch (fertiElemnt)
                {
                    case FertiElements.N:
                        // Each case names the engine variables it needs, then reads them from
                        // FertiEngineDataOut. FertilizerEquivCoeff is the same field for every
                        // element, so each read happens right after that element's own
                        // GetFertiVariable call.
                        GetFertiVariable(fertiEngineData, fertiElemnt, new List<string>
                            {"FertilizerEquivCoeff", "ActionAppCoeffUse", "RemainsAfterWinterCoef", "AutumnAppCoeffUse"});
                        // A memorized nitrogen equivalence coefficient is kept. The other three
                        // nitrogen values are always replaced by the engine outputs.
                        if (!ActionRule.IsMemorizedCoeff(actionSupportSupply, FertiElements.N, actionStatus, lookupSupply))
                            actionSupportSupply.FertilizerEquivalenceCoeffN =
                                fertiEngineData.FertiEngineDataOut.FertilizerEquivCoeff;
                        actionSupportSupply.UseApparentCoeffN = fertiEngineData.FertiEngineDataOut.ActionAppCoeffUse;
                        actionSupportSupply.RemainsAfterWinterCoef = fertiEngineData.FertiEngineDataOut.RemainsAfterWinterCoef;
                        actionSupportSupply.AutumnAppCoeffUse = fertiEngineData.FertiEngineDataOut.AutumnAppCoeffUse;
                        break;
                    // Phosphorus, potassium, magnesium and sulphur each take only their
                    // equivalence coefficient.
                    case FertiElements.P:
                        GetFertiVariable(fertiEngineData, fertiElemnt, new List<string> { "FertilizerEquivCoeff" });
                        actionSupportSupply.FertilizerEquivalenceCoeffP =
                                fertiEngineData.FertiEngineDataOut.FertilizerEquivCoeff;
                        break;
                    case FertiElements.K:
                        GetFertiVariable(fertiEngineData, fertiElemnt, new List<string> { "FertilizerEquivCoeff" });
                        actionSupportSupply.FertilizerEquivalenceCoeffK =
                                fertiEngineData.FertiEngineDataOut.FertilizerEquivCoeff;
                        break;
                    // Calcium also takes the computed neutralizing content alongside its
                    // equivalence coefficient.
                    case FertiElements.Ca:
                        GetFertiVariable(fertiEngineData, fertiElemnt, new List<string> {
                            "FertilizerEquivCoeff", "NeutralizingContentCalc"});
                        actionSupportSupply.FertilizerEquivalenceCoeffCa =
                                fertiEngineData.FertiEngineDataOut.FertilizerEquivCoeff;
                        actionSupportSupply.NeutralizingContentCa =
                                fertiEngineData.FertiEngineDataOut.NeutralizingContentCalc;
                        break;
                    case FertiElements.Mg:
                        GetFertiVariable(fertiEngineData, fertiElemnt, new List<string> { "FertilizerEquivCoeff" });
                        actionSupportSupply.FertilizerEquivalenceCoeffMG =
                                fertiEngineData.FertiEngineDataOut.FertilizerEquivCoeff;
                        break;
                    case FertiElements.S:
                        GetFertiVariable(fertiEngineData, fertiElemnt, new List<string> { "FertilizerEquivCoeff" });
                        actionSupportSupply.FertilizerEquivalenceCoeffS =
                                fertiEngineData.FertiEngineDataOut.FertilizerEquivCoeff;
                        break;
                }
            }
            return businessResult;
        }
        #endregion
    }
}

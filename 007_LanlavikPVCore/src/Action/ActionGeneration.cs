/*
 * Copies a set of reference actions from one reference plot onto a list of target plots, moves
 * their dates by an offset, and saves the copies. Execute loads the reference actions with all
 * their details, GenerateActions rewrites each one in place for the target plots, and
 * CutActionsThreshold splits any action that goes over the domain size settings. The results are
 * then saved and passed to the fertilizing service. Quantities, volume and duration are rescaled
 * in proportion to worked surface, so a product line of 50 on a 2 ha reference support becomes 75
 * on a 3 ha target plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Common.Action.Generation;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Action
{
    using Action = Lanlavik.PV.Common.Action.Action;
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    /// <summary>
    /// Action generation service.
    /// </summary>
    public class ActionGeneration
    {
        #region Attributes
        
        /// <summary>
        /// The Function manager.
        /// </summary>
        private Lanlavik.Rights.FunctionManager _functionManager;

        #endregion

        /// <summary>
        /// Retrieves the Function manager.
        /// </summary>
        /// <param name="connect">The connection.</param>
        /// <param name="br">The BusiuessResult.</param>
        /// <returns>FunctionManager.</returns>
        public Lanlavik.Rights.FunctionManager GetFunctionManager(Connect connect, BusinessResult br)
        {
            // Lazy cache: the connection and result given on the first call are used to load the
            // functions, and later calls return the same manager whatever arguments they pass.
            if (_functionManager == null)
            {
                _functionManager = ComputeRightDalService.GetFunctions(connect, br, false);
            }

            return _functionManager;
        }

        /// <summary>
        /// Executes the generate actions.
        /// </summary>
        /// <param name="plotIds">The plot ids.</param>
        /// <param name="refPlotId">The ref plot id.</param>
        /// <param name="refActionIds">The ref action ids.</param>
        /// <param name="offset">The offset of dates.</param>
        /// <returns>The generated actions and the modified refrence actions.</returns>
        public BusinessResult<ActionGenerationResult> Execute(IList<Guid> plotIds, Guid refPlotId, IList<Guid> refActionIds, double offset)
        {
            // Errors from loading, saving and the fertilizing update all build up in this one
            // result, which is returned even when some steps reported errors.
            var result = new BusinessResult<ActionGenerationResult>();
            result.Value = new ActionGenerationResult();

            // load the reference actions
            ActionInfoLevels actionLevel =
                ActionInfoLevels.Description |
                ActionInfoLevels.PlotId |
                ActionInfoLevels.Castes |
                ActionInfoLevels.Supplies |
                ActionInfoLevels.Equipments |
                ActionInfoLevels.Harvests |
                ActionInfoLevels.Thirds;
            // RespectThreshold is false so every requested reference action is loaded whatever its
            // size; size limits are applied after generation instead.
            ActionFilter filter = new ActionFilter
            {
                ActionIds = new List<Guid>(refActionIds),
                LoadingLevel = LoadingLevel.Full,
                RespectThreshold = false,
            };
            var actions = new ActionDalService().LoadActionsWithDependencies(new List<Guid>(refActionIds), LoadingLevel.Full, actionLevel, filter, null, result);

            var settings = new ActionDomainSettingsDalService().LoadSettings(PVContextLevel.ConnectId, null, out var br);
            //Generated actions
            List<Action> generatedActions = CutActionsThreshold(this.GenerateActions(actions, plotIds, refPlotId, offset), (ActionDomainSettings)settings, out var errorActionIds);
            result.Value.ErrorActionIds = errorActionIds;
            // At this point the action count holds only the actions that were not split, so HasCut
            // is true when the split pieces plus the kept actions are more than the kept actions
            // plus those that could not be split.
            result.Value.HasCut = generatedActions.Count > actions.Count + result.Value.ErrorActionIds.Count;
            // Saves the generated actions, including the pieces of any split action, in one call.
            new ActionDalService().AddActions(new ActionCollection(generatedActions), new ActionFilter(), null, result, out var _);
            var fertilizingService = new FertiService();
            var fertilizingActions = new ActionCollection();
            // Only actions that carry supplies are sent to the fertilizing update; actions without
            // products are saved but not recalculated there.
            foreach (var actionItem in generatedActions.Where(item => item.ActionSupplies.IsNotNullOrEmpty()))
            {
                fertilizingActions.Add(actionItem);
            }
            var resultDal = fertilizingService.UpdateFertilizingActions(fertilizingActions, null, null, ActionModes.Execution);
            result.Merge(resultDal);
            return result;
        }

        /// <summary>
        /// Generates pres enregistrement des actions.
        /// </summary>
        /// <param name="actions">The generated actions reference.</param>
        /// <param name="plotIds">The plot ids.</param>
        /// <param name="refPlotId">The ref plot id.</param>
        /// <param name="offset">The offset of dates.</param>
        /// <returns>A collection of modifiedd actions.</returns>
        private ActionCollection GenerateActions(ActionCollection actions, IList<Guid> plotIds, Guid refPlotId, double offset)
        {
            // GenerateActions loads everything needed for the copy in one place, trims each
            // reference action down to the reference plot's support, and then rebuilds each action
            // for the target plots.
            var br = new BusinessResult();
            var plots = new PlotCollection();
            var referencePlot = new PlotCollection();
            Lanlavik.PV.Core.Parcels.Plot.PlotLoader plotLoader = new PlotLoader();
            // Both plot loads share one data session and the same business result, so their errors
            // are collected in this result.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                plotLoader.Br = br;
                plotLoader.Connect = session.Connection as Connect;
                plotLoader.FunctionManager = this.GetFunctionManager(session.Connection as Connect, br);
                // Target plots are loaded with their surface and the SPE and ZNT spreading
                // surfaces, because ComputeSpeKind picks the worked surface from these.
                plotLoader.LoadNoSync(new PlotFilter() { RespectThreshold = false, Ids = new HashSet<Guid> (plotIds), LoadingLevel = LoadingLevel.Full }, PlotInfoLevels.PlotId | PlotInfoLevels.Surface | PlotInfoLevels.PlotSPESpreadingSurface | PlotInfoLevels.PlotZNTSpreadingSurface, plots);
                // The reference plot is loaded only for its support id, which decides which
                // support of each reference action is kept as the template.
                plotLoader.LoadNoSync(new PlotFilter() { RespectThreshold = false, Ids = new HashSet<Guid>() { refPlotId }, LoadingLevel = LoadingLevel.Full }, PlotInfoLevels.PlotId, referencePlot);
            }

            // The reference plot must have been loaded, because First throws on an empty
            // collection.
            var refPlot = referencePlot.First();
            // Loads every third used by any reference action, so that each one's starting and
            // ending dates can be checked against the shifted action date.
            var loadThirdFilter = new LookupThirdFilter()
            {
                IdsToLoad = new HashSet<Guid>(actions.SelectMany(item => item.ActionThirds).Select(item => item.ProdFactId).Distinct().ToList()),
                ThirdCategories = ThirdCategories.Employee | ThirdCategories.All,
                LoadingLevel = LoadingLevel.Full
            };

            // Maps each third id to its starting and ending date; GenerateAction looks up every
            // action third in this dictionary.
            var farmLabors = new LoadThirdService().LoadThirds(loadThirdFilter, out br)
                .ToDictionary(item => item.Id, item => new Tuple<DateTime?, DateTime?>(item.StartingDate, item.EndingDate));

            var speKinds = PlotDalService.LoadSPEKinds(LoadingLevel.Id, null, br);
            var dicPhytoUses = GetPhytoUses(actions, plots);

            // Captured before RemoveAllSupportsExceptOne, so each value is the worked surface
            // summed over every support of the reference action, not only the reference plot's
            // support. It is keyed by the old action id.
            var oldActionWorkedSurface = actions.ToDictionary(item => item.Id, item => item.ActionPlots.Sum(t => t.WorkedSurface));

            // After this each action keeps only the lines for the reference plot's support, and
            // GenerateAction uses these as the template to clone for each target plot.
            RemoveAllSupportsExceptOne(actions, refPlot.PlotDescription.SupportId);

            foreach (var action in actions)
            {
                GenerateAction(offset, plots, farmLabors, speKinds, dicPhytoUses, oldActionWorkedSurface, action);
            }

            // Every generated action is marked as a manual user change.
            ActionRuleService.SetLastUserModification(actions, true, ActionOrigins.Manual);
            return actions;
        }

        /// <summary>
        /// Generates an action after the initialization.
        /// </summary>
        /// <param name="offset">The offset of dates.</param>
        /// <param name="plots">The plot collection.</param>
        /// <param name="farmLabors">Dictionary of farmLabors with StartingDate and EndingDate associated.</param>
        /// <param name="speKinds">List of Spe Kinds.</param>
        /// <param name="dicPhytoUses">Phyto uses list.</param>
        /// <param name="oldActionWorkedSurface">The old action worked surface.</param>
        /// <param name="action">The action.</param>
        private static void GenerateAction(double offset, PlotCollection plots, Dictionary<Guid, Tuple<DateTime?, DateTime?>> farmLabors, SPEKindCollection speKinds, Dictionary<Guid, List<PhytoUse>> dicPhytoUses, Dictionary<Guid, decimal> oldActionWorkedSurface, Action action)
        {
            // The new id is created first because each new action plot needs it, while the old id
            // must stay on the action until the surface lookups below are done.
            var id = Guid.NewGuid();
            // Adds the offset in days, fractions included, to both dates; both dates must have
            // values, because Value throws on null.
            action.ActionDescription.StartingDate = action.ActionDescription.StartingDate.Value.AddDays(offset);

            action.ActionDescription.EndingDate = action.ActionDescription.EndingDate.Value.AddDays(offset);

            action.ActionDescription.StartTime = null; // On met que la date

            action.ActionDescription.FinishTime = null;

            // All generated actions take the harvest year of the first target plot, so the plot
            // list must not be empty.
            action.ActionDescription.HarvestYearId = plots.First().PlotDescription.HarvestYearId;

            action.ActionWeather = ActionRule.InitializeActionWeatherDefaultValues();

            action.ActionDescription.ActionStatusId = 2;

            action.ActionDescription.AdviceId = null;

            action.ActionDescription.IsBellatroPreco = 0;
            action.ActionDescription.IsDiagPhytoExcluded = false;
            action.ActionDescription.DiagPhytoExcludedDate = null;
            action.ActionDescription.DiagPhytoExcludedUserId = null;

            action.ActionDescription.SourceId = null;

            // After the trimming this is the one support left, on the reference plot; it is the
            // template for the new plots and the divisor for every quantity below.
            var firstSupport = action.ActionPlots.First();

            for (int i = 0; i < plots.Count; i++)
            {
                var plot = plots[i];

                // First stays the template during the loop because new plots are appended at the
                // end. SupportOrder follows the order of the target plots.
                var newActionPlot = (ActionPlot)action.ActionPlots.First().Clone();
                newActionPlot.SupportId = plot.PlotDescription.SupportId;
                newActionPlot.ActionId = id;
                newActionPlot.ActionSupportId = Guid.NewGuid();
                newActionPlot.PlotId = plot.Id;
                newActionPlot.SupportOrder = i;
                ComputeSpeKind(newActionPlot, plot, speKinds);
                action.ActionPlots.Add(newActionPlot);
            }

            // Run only after the loop, since each pass clones the first plot.
            action.ActionPlots.Remove(firstSupport); // Supprime le premier support car il a servi de modèle (c.f. "RemoveAllSupportsExceptOne"

            // Both values are rescaled by new total surface over old total surface: a drench
            // volume of 200 on 10 ha becomes 300 when the target plots sum to 15 ha. The int cast
            // cuts any fraction off the duration.
            action.ActionDescription.DrenchVolume = (action.ActionDescription.DrenchVolume / oldActionWorkedSurface[action.Id]) * action.ActionPlots.Sum(i => i.WorkedSurface);
            action.ActionDescription.Duration = (int)((action.ActionDescription.Duration / oldActionWorkedSurface[action.Id]) * action.ActionPlots.Sum(i => i.WorkedSurface));
            // Only now is the old id replaced, after the last lookup in the dictionary keyed by
            // the old id.
            action.Id = id;

            // Produits
            for (var i = 0; i < action.ActionSupplies.Count; i++)
            {
                // Each supply must still have at least one support line after the trimming,
                // because First is used as the template.
                var supply = action.ActionSupplies[i];
                supply.ActionId = action.Id;
                supply.ActionSupplyBatchNumberIds = null;
                supply.Comment = null;
                supply.SupportOrder = i;
                var prodFact = supply.ActionSupportProdFacts.First();
                for (int j = 0; j < plots.Count; j++)
                {
                    var plot = plots[j];
                    var newProdFact = (ActionSupportSupply)supply.ActionSupportProdFacts.First().Clone();
                    // Per-plot quantity is the template quantity per unit of reference surface
                    // times this plot's new worked surface, found through the action plot created
                    // above for the plot.
                    newProdFact.Quantity = (newProdFact.Quantity / firstSupport.WorkedSurface) * action.ActionPlots.First(item => item.PlotId == plot.Id).WorkedSurface;
                    newProdFact.Persistence = null;
                    newProdFact.SupportId = plot.PlotDescription.SupportId;

                    // If any target plot has no use for this product that matches its crop and the
                    // current target and treatment kind, both are cleared on the whole supply.
                    // Later plots are then checked against the cleared values.
                    if (!HasPhytoUse(dicPhytoUses, newProdFact.ProdFactId, plot.PlotCrop?.CropId, supply.TargetId, supply.TreatmentKindId))
                    {
                        supply.TargetId = null;
                        supply.TreatmentKindId = null;
                    }

                    supply.ActionSupportProdFacts.Add(newProdFact);
                }

                // The template line is removed only after one clone has been added for each target
                // plot.
                supply.ActionSupportProdFacts.Remove(prodFact);
            }

            // Equiments
            for (var i = 0; i < action.ActionEquipments.Count; i++)
            {
                var equipement = action.ActionEquipments[i];
                equipement.ActionId = action.Id;

                // Equipment lines follow the same clone, scale and remove-template pattern as
                // supplies, without the phyto use check.
                var prodFact = equipement.ActionSupportProdFacts.First();
                for (int j = 0; j < plots.Count; j++)
                {
                    var plot = plots[j];
                    var newProdFact = (ActionSupportEquipment)prodFact.Clone();
                    newProdFact.Quantity = (newProdFact.Quantity / firstSupport.WorkedSurface) * action.ActionPlots.First(item => item.PlotId == plot.Id).WorkedSurface;
                    newProdFact.SupportId = plot.PlotDescription.SupportId;
                    equipement.ActionSupportProdFacts.Add(newProdFact);
                }

                equipement.ActionSupportProdFacts.Remove(prodFact);
            }

            // Drops thirds whose availability dates exclude the new starting date, so it has to
            // run after the offset is applied. Each action third must be in the loaded dictionary,
            // because the indexer throws on a missing key.
            action.ActionThirds.RemoveAll(item => !IsAvailableFarmLabor(action.ActionDescription.StartingDate, farmLabors[item.ProdFactId].Item1, farmLabors[item.ProdFactId].Item2));

            // Mains d'oeuvres
            for (var i = 0; i < action.ActionThirds.Count; i++)
            {
                var farmLabor = action.ActionThirds[i];
                farmLabor.ActionId = action.Id;
                var prodFact = farmLabor.ActionSupportProdFacts.First();
                for (int j = 0; j < plots.Count; j++)
                {
                    var plot = plots[j];
                    var newProdFact = (ActionSupportThird)prodFact.Clone();
                    newProdFact.SupportId = plot.PlotDescription.SupportId;
                    // Labor quantity is scaled by surface the same way as products and equipment.
                    newProdFact.Quantity = (newProdFact.Quantity / firstSupport.WorkedSurface) * action.ActionPlots.First(item => item.PlotId == plot.Id).WorkedSurface;
                    farmLabor.ActionSupportProdFacts.Add(newProdFact);
                }

                farmLabor.ActionSupportProdFacts.Remove(prodFact);
            }

            //Récolte
            for (var i = 0; i < action.ActionHarvests.Count; i++)
            {
                var harvest = action.ActionHarvests[i];
                harvest.ActionId = action.Id;
                var prodFact = harvest.ActionSupportProdFacts.First();
                for (int j = 0; j < plots.Count; j++)
                {
                    var plot = plots[j];
                    var newProdFact = (ActionSupportHarvest)prodFact.Clone();
                    newProdFact.SupportId = plot.PlotDescription.SupportId;
                    newProdFact.Quantity = (newProdFact.Quantity / firstSupport.WorkedSurface) * action.ActionPlots.First(item => item.PlotId == plot.Id).WorkedSurface;
                    var harvestMovement = new HarvestMovement();
                    // Each per-plot harvest line gets one new movement, set to default values for
                    // its unit, action, product and support, and carrying the scaled quantity.
                    HarvestMovementRule.InitializeDefaultValues(harvestMovement, newProdFact.UnitId, action.Id, newProdFact.ProdFactId, newProdFact.SupportId);
                    harvestMovement.Quantity = newProdFact.Quantity;
                    newProdFact.HarvestMovements = new HarvestMovementCollection() { harvestMovement };
                    harvest.ActionSupportProdFacts.Add(newProdFact);
                }

                harvest.ActionSupportProdFacts.Remove(prodFact);
            }

            // A Cuaderno action that exists is replaced by a new empty one; an action with none
            // keeps none.
            if (action.CuadernoAction != null)
            {
                action.CuadernoAction = new Common.Action.Cuaderno.CuadernoAction();
            }

            // Agronomist, justification and documents are not copied to the new actions.
            action.ActionDescription.AgronomistThirdId = null;
            action.ActionDescription.AgronomicJustification = null;
            action.ActionDocuments = null;
        }

        /// <summary>
        /// Loads uses for all action supplies and all plots in specific dictionary.
        /// </summary>
        /// <param name="actions">The generated Actions listed by phyto id.</param>
        /// <param name="plots">The plots.</param>
        /// <returns>Dictionary of phyto uses to find the adapted target.</returns>
        private static Dictionary<Guid, List<PhytoUse>> GetPhytoUses(ActionCollection actions, PlotCollection plots)
        {
            // Collects each distinct product id from the supplies of every action; the data
            // service is only called when there is at least one.
            PhytoUseFilter phytoUseFilter = new PhytoUseFilter() { LoadingLevel = LoadingLevel.Full, RespectThreshold = false, PhytoIds = actions.SelectMany(item => item.ActionSupplies).Select(item => item.ProdFactId).Distinct().ToList() };
            PhytoUseCollection phytoUses;
            if (phytoUseFilter.PhytoIds?.Count > 0)
            {
                phytoUses = new PhytoDalService().LoadPhytoUses(phytoUseFilter).Value;
            }
            else
            {
                phytoUses = new PhytoUseCollection();
            }

            HashSet<Guid> crops;
            // When a plot has a crop, only uses tied to those crops or with no support are kept. Otherwise only uses
            // with no support remain. The returned dictionary omits products that have no kept
            // use.
            if (plots.Any(item => item.PlotCrop?.CropId.HasValue == true))
            {
                crops = new HashSet<Guid>(plots.Where(item => item.PlotCrop?.CropId.HasValue == true).Select(item => item.PlotCrop.CropId.Value));
                phytoUses.RemoveAll(item => item.PhytoUseSupportKind != PhytoUseSupportKinds.NoSupport && !crops.Contains(item.PhytoUseSupportId));
            }
            else
            {
                crops = new HashSet<Guid>();
                phytoUses.RemoveAll(item => item.PhytoUseSupportKind != PhytoUseSupportKinds.NoSupport);
            }

            // Uses are grouped by product id, so HasPhytoUse gets every kept use of a product from
            // a single lookup.
            return phytoUses.GroupBy(k => k.PhytoId).ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>
        /// Cut actions that go over the thresholds.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <param name="settings">The parameters settings.</param>
        /// <param name="errorActionIds">List of action ids where the number of plots generates an overflow.</param>
        /// <returns>List of new actions cut by threshold size.</returns>
        private static List<Action> CutActionsThreshold(ActionCollection actions, ActionDomainSettings settings, out List<Guid> errorActionIds)
        {
            // Walks backwards so that RemoveAt does not move items that have not been visited yet;
            // the returned list is therefore in reverse order of the input.
            errorActionIds = new List<Guid>();
            List<Action> newActionsThresholders = new List<Action> { };
            for (int i = actions.Count - 1; i >= 0; i--)
            {
                // An action within the size settings is kept unchanged. An action over them is
                // split by ActionRule.RespectThreshold using the plot count and total size limits,
                // and is then removed from the input collection.
                if (!ActionRule.CheckSize(actions[i], settings))
                {
                    newActionsThresholders.AddRange(
                        ActionRule.RespectThreshold(new List<Action> { actions[i] }, settings.PlotCountThreshold, settings.TotalSizeThreshold, out var cutErrorActionIds));
                    // Ids of actions that could not be split within the limits are collected and
                    // returned to the caller through ErrorActionIds.
                    if (cutErrorActionIds != null)
                    {
                        errorActionIds.AddRange(cutErrorActionIds);
                    }

                    actions.RemoveAt(i);
                }
                else
                {
                    newActionsThresholders.Add(actions[i]);
                }
            }

            return newActionsThresholders;
        }

        /// <summary>
        /// Check if the supply has access to the plot.
        /// </summary>
        /// <param name="phytoUses">A list of available phyto uses.</param>
        /// <param name="supplyId">The supply Id.</param>
        /// <param name="cropId">The crop Id.</param>
        /// <param name="targetId">The target Id.</param>
        /// <param name="treatmentKindId">The treatment Kind Id.</param>
        /// <returns>Return true or false whether the supply has access to that plot or not.</returns>
        private static bool HasPhytoUse(Dictionary<Guid, List<PhytoUse>> phytoUses, Guid supplyId, Guid? cropId, Guid? targetId, Guid? treatmentKindId)
        {
            // A product with no kept uses has no entry in the dictionary and never matches.
            if (!phytoUses.ContainsKey(supplyId))
            {
                return false;
            }

            // The eight checks all come down to one rule. A use matches when its support is
            // NoSupport or equals the plot's crop, its target is empty or equals the supply's
            // target, and its treatment kind is empty or equals the supply's. The first matching
            // use returns true.
            foreach (PhytoUse phytoUse in phytoUses[supplyId])
            {
                if (phytoUse.PhytoUseSupportKind == PhytoUseSupportKinds.NoSupport &&
                    phytoUse.PhytoUseTargetId.IsNullOrEmpty() &&
                    phytoUse.TreatmentKindId.IsNullOrEmpty())
                {
                    return true;
                }

                if (phytoUse.PhytoUseSupportKind == PhytoUseSupportKinds.NoSupport &&
                    phytoUse.PhytoUseTargetId == targetId &&
                    phytoUse.TreatmentKindId.IsNullOrEmpty())
                {
                    return true;
                }

                if (phytoUse.PhytoUseSupportKind == PhytoUseSupportKinds.NoSupport &&
                    phytoUse.PhytoUseTargetId.IsNullOrEmpty() &&
                    phytoUse.TreatmentKindId == treatmentKindId)
                {
                    return true;
                }

                if (phytoUse.PhytoUseSupportKind == PhytoUseSupportKinds.NoSupport &&
                    phytoUse.PhytoUseTargetId == targetId &&
                    phytoUse.TreatmentKindId == treatmentKindId)
                {
                    return true;
                }

                if (phytoUse.PhytoUseSupportId == cropId &&
                    phytoUse.PhytoUseTargetId.IsNullOrEmpty() &&
                    phytoUse.TreatmentKindId.IsNullOrEmpty())
                {
                    return true;
                }

                if (phytoUse.PhytoUseSupportId == cropId &&
                    phytoUse.PhytoUseTargetId == targetId &&
                    phytoUse.TreatmentKindId.IsNullOrEmpty())
                {
                    return true;
                }

                if (phytoUse.PhytoUseSupportId == cropId &&
                    phytoUse.PhytoUseTargetId.IsNullOrEmpty() &&
                    phytoUse.TreatmentKindId == treatmentKindId)
                {
                    return true;
                }

                if (phytoUse.PhytoUseSupportId == cropId &&
                    phytoUse.PhytoUseTargetId == targetId &&
                    phytoUse.TreatmentKindId == treatmentKindId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether this instance [can apply farm labor] the specified action date.
        /// </summary>
        /// <param name="actionDate">The action date.</param>
        /// <param name="startingDate">The starting date.</param>
        /// <param name="endingDate">The ending date.</param>
        /// <returns>Returns indication whether the farm labor is available on the date.</returns>
        private static bool IsAvailableFarmLabor(DateTime? actionDate, DateTime? startingDate, DateTime? endingDate)
        {
            // An action without a starting date keeps all its thirds.
            if (!actionDate.HasValue)
            {
                return true;
            }

            // Missing bounds are open: a third with no starting date is available from any date,
            // and one with no ending date is available up to any date.
            if (startingDate.HasValue && DateHelper.IsGreaterThan(startingDate.Value, actionDate.Value))
            {
                return false;
            }

            if (endingDate.HasValue && DateHelper.IsLessThan(endingDate.Value, actionDate.Value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes all supports except one in all actions.
        /// </summary>
        /// <param name="actions">The actions to treat.</param>
        /// <param name="supportId">The id of the support to stay.</param>
        private static void RemoveAllSupportsExceptOne(ActionCollection actions, Guid supportId)
        {
            foreach (var action in actions)
            {
                // Each line is cast to its concrete support type to read SupportId, so every line
                // in these collections must be of that type.
                action.ActionPlots.RemoveAll(item => ((ActionSupport)item).SupportId != supportId);
                foreach (var supplies in action.ActionSupplies)
                {
                    supplies.ActionSupportProdFacts.RemoveAll(item => ((ActionSupportSupply)item).SupportId != supportId);
                }

                foreach (var thirds in action.ActionThirds)
                {
                    thirds.ActionSupportProdFacts.RemoveAll(item => ((ActionSupportThird)item).SupportId != supportId);
                }

                foreach (var equipments in action.ActionEquipments)
                {
                    equipments.ActionSupportProdFacts.RemoveAll(item => ((ActionSupportEquipment)item).SupportId != supportId);
                }

                foreach (var harvests in action.ActionHarvests)
                {
                    harvests.ActionSupportProdFacts.RemoveAll(item => ((ActionSupportHarvest)item).SupportId != supportId);
                }
            }
        }

        /// <summary>
        /// Compute the spe kind.
        /// </summary>
        /// <param name="actionPlot">Action's plot.</param>
        /// <param name="plot">The plot.</param>
        /// <param name="speKinds">List of SPE kind.</param>
        private static void ComputeSpeKind(ActionPlot actionPlot, Plot plot, SPEKindCollection speKinds)
        {
            // The worked surface starts as the plot's full surface, is replaced by the spreading
            // surface for the copied SPE kind when the plot has one, and is replaced again by the
            // ZNT kind's spreading surface when a ZNT kind is set.
            actionPlot.WorkedSurface = plot.PlotSurfaces.Surface;
            if (!actionPlot.SPEKindId.IsNullOrEmpty() && plot.PlotSurfaces.PlotSPESpreadingSurfaces.Any(i => i.SPEKindId == actionPlot.SPEKindId))
            {
                actionPlot.WorkedSurface = plot.PlotSurfaces.PlotSPESpreadingSurfaces.First(i => i.SPEKindId == actionPlot.SPEKindId).SpreadingSurface;
            }

            if (!actionPlot.ZNTKindId.IsNullOrEmpty())
            {
                // A missing spreading surface for the copied ZNT kind gives zero, so the fallback below applies.
                actionPlot.WorkedSurface = plot.PlotSurfaces.PlotZNTSpreadingSurfaces.FirstOrDefault(i => i.ZNTKindId == actionPlot.ZNTKindId)?.SpreadingSurface ?? 0;
            }

            // If the result is zero or less, the plot falls back to the SPE kind whose code is
            // Other, with no ZNT kind and the full plot surface. That kind must exist in the
            // loaded list, because First throws otherwise.
            if (actionPlot.WorkedSurface <= 0)
            {
                actionPlot.SPEKindId = speKinds.First(spe => spe.Code == SPEKindCode.Other.StringValueOf()).SPEKindId;
                actionPlot.ZNTKindId = null;
                actionPlot.WorkedSurface = plot.PlotSurfaces.Surface;
            }
        }
    }
}

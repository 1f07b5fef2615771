/*
 * Handles creating, updating, deleting and loading harvests, and recomputing realized yield. Add
 * and update run a chain of HarvestRuleService checks and return as soon as one records a problem.
 * The rights functions from ComputeRightDalService feed the Cuaderno check. A harvest that passes
 * is wrapped in a HarvestCollection for HarvestDalService.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Sync;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Action = Lanlavik.PV.Common.Action.Action;

namespace Lanlavik.PV.Core.Harvest
{
    public class InputHarvestService : ServiceBase, IInputHarvestService
    {
        /// <summary>
        /// Checks run in a fixed order: unicity, then the unit for a culture with a botanical
        /// species, then the Cuaderno data against the rights functions. Any recorded violation or
        /// failure returns before AddHarvests is called.
        /// </summary>
        public void AddHarvest(Common.Harvest.Harvest harvest, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(harvest, "harvest");

            //Check de l'unicité
            new HarvestRuleService().CheckHarvestUnicity(harvest, false, null, businessResult);
            if (businessResult.HasViolations())
                return;

            // Check de l'unité de la culture si une unité est définie
            if (harvest.HarvestDescription.HarvestKind == HarvestKinds.Culture
                && harvest.HarvestDescription.BotanicalSpeciesId != 0)
            {
                new HarvestRuleService().CheckHarvestUnit(harvest, null, businessResult);
                if (businessResult.HasViolations())
                    return;
            }

            // A failure while loading the functions also ends the add.
            var functions = ComputeRightDalService.GetFunctions(null, businessResult, false);

            if (!businessResult.IsSuccess)
                return;

            new HarvestRuleService().CheckCuadernoInfo(harvest, businessResult, functions);

            if (!businessResult.IsSuccess)
                return;

            //interdiction des caractères '_' et '*' en fin de check
            HarvestRuleService.CheckForbiddenCharacters(harvest);

            // The data layer takes a collection, so the single harvest is wrapped before
            // AddHarvests is called with a default filter.
            HarvestCollection harvestCollection = new HarvestCollection();
            harvestCollection.Add(harvest);

            HarvestDalService.AddHarvests(harvestCollection, new HarvestFilter(), null, businessResult);
        }

        public BusinessResult DeleteHarvests(List<Guid> harvestIds)
        {
            ParameterHelper.CheckNullParameter(harvestIds, "harvestIds");
            HarvestDalService harvestDalService = new HarvestDalService();

            // Returns the data service's result unchanged.
            return harvestDalService.DeleteHarvests(harvestIds, false, new HarvestFilter(), null);
        }

        #region IHarvestService Membres

        public BusinessResult<HarvestCollection> LoadHarvests(HarvestFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            return HarvestDalService.LoadHarvests(filter, null);
        }

        /// <summary>
        /// The checks that run depend on infoLevels. With HarvestDescription, the usage check
        /// always runs, and the unit check runs for a culture with a species. Otherwise, with Unit,
        /// a culture with a species gets the unit check and a technical intervention gets the usage
        /// check. Example: HarvestDescription | Unit on a technical intervention takes only the
        /// first branch, so the usage check runs and the unit check does not.
        /// </summary>
        public BusinessResult UpdateHarvest(Common.Harvest.Harvest harvest, HarvestInfoLevels infoLevels)
        {
            BusinessResult businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(harvest, "harvest");
            ParameterHelper.CheckNullParameter(infoLevels, "infoLevels");

            //Check de l'unicité
            new HarvestRuleService().CheckHarvestUnicity(harvest, false, null, businessResult);

            if (businessResult.HasViolations())
                return businessResult;

            if (infoLevels.HasFlag(HarvestInfoLevels.HarvestDescription))
            {
                new HarvestRuleService().CheckHarvestUsed(harvest.Id, null, businessResult);
                if (businessResult.HasViolations())
                    return businessResult;

                if (harvest.HarvestDescription.HarvestKind == HarvestKinds.Culture
                    && harvest.HarvestDescription.BotanicalSpeciesId != 0)
                {
                    new HarvestRuleService().CheckHarvestUnit(harvest, null, businessResult);
                }
            }
            else if (infoLevels.HasFlag(HarvestInfoLevels.Unit))
            {
                if (harvest.HarvestDescription.HarvestKind == HarvestKinds.Culture
                    && harvest.HarvestDescription.BotanicalSpeciesId != 0)
                {
                    new HarvestRuleService().CheckHarvestUnit(harvest, null, businessResult);
                }
                else if (harvest.HarvestDescription.HarvestKind == HarvestKinds.TechnicalIntervention)
                {
                    new HarvestRuleService().CheckHarvestUsed(harvest.Id, null, businessResult);
                }
            }

            // Stops on violations from whichever branch ran, including unit checks that did not
            // return on their own.
            if (businessResult.HasViolations())
                return businessResult;

            var functions = ComputeRightDalService.GetFunctions(null, businessResult, false);

            if (!businessResult.IsSuccess)
                return businessResult;

            new HarvestRuleService().CheckCuadernoInfo(harvest, businessResult, functions);

            if (!businessResult.IsSuccess)
                return businessResult;

            //interdiction des caractères '_' et '*' en fin de check
            HarvestRuleService.CheckForbiddenCharacters(harvest);

            HarvestCollection harvestCollection = new HarvestCollection();
            harvestCollection.Add(harvest);
            // The filter carries infoLevels to the data layer. Its result is then merged into the
            // result that holds the check outcomes.
            BusinessResult  updateResult = HarvestDalService.UpdateHarvests(harvestCollection, new HarvestFilter { InfoLevels = infoLevels }, null);

            businessResult.Merge(updateResult);

            return businessResult;
        }

        public void UpdateHarvestQuantity(Common.Harvest.Harvest harvest, HarvestInfoLevels harvestInfoLevels, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvest, "harvest");
            businessResult = new BusinessResult();
            // The data layer's out parameter supplies the returned result and replaces the one
            // created above.
            HarvestDalService.UpdateHarvestQuantity(harvest, harvestInfoLevels, out businessResult);
        }

        /// <summary>
        /// When the helper reports harvestId as empty, an empty result is returned and no query
        /// runs.
        /// </summary>
        public BusinessResult ComputeRealizedYield(Guid harvestId)
        {
            BusinessResult businessResult = new BusinessResult();

            if (!GuidHelper.IsNullOrEmpty(harvestId))
            {
                ActionFilter actionFilter = new ActionFilter();

                actionFilter.HarvestIds = new List<Guid>() { harvestId };
                actionFilter.ActionFilterSettings = new ActionFilterSettings() { ActionStatuses = ActionStatuses.Realized };

                ActionDalService actionDalService = new ActionDalService();

                // Recherche des actions ayant des supports avec des cultures
                List<Guid> supportIds = actionDalService.LoadActionsWithDependencies(null, LoadingLevel.Fill, ActionInfoLevels.ActionPlots, actionFilter, null, businessResult)
                                                        .Where(x => x.ActionPlots != null)
                                                        .SelectMany(item => item.ActionPlots)
                                                        .Select(item => item.SupportId).Distinct().ToList();

                // Support ids from the realized actions' plots are collected above. Actions with
                // null ActionPlots are skipped and duplicates dropped, so two actions on S1, one
                // also on S2, give [S1, S2] and each support is updated once.
                ActionDalService.UpdatePlotRealizedYield(supportIds, null, businessResult);
            }
            return businessResult;
        }
        #endregion
    }
}

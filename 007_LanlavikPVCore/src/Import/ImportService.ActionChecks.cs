/*
 * Validates imported actions, adds them to storage, and rewrites their violation messages into
 * import-specific wording that names each action by its start date and operation. AddActions
 * drives the add path: CheckAction runs a chain of staged rules on each action, and an action that
 * passes is written through ActionDalService. Actions that carry supplies also go through
 * FertiService before and after the write. Each action's result is merged into one shared
 * BusinessResult, and the ids of actions that end without violations are returned. For updates,
 * CompleteActionSupport and CompleteActionSupportSupplyPersistence copy plots and persistence
 * values from the stored action onto the incoming one, while the two Compute helpers handle the
 * outcome.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Import
{
    public partial class ImportService : ServiceBase, IImportService
    {
        /// <summary>
        /// Copies Persistence values from the stored copy of an action onto the incoming one.
        /// Actions are matched by Id, supplies by ProdFactId and support lines by SupportId. A
        /// value is copied only where the stored support line has one, so an incoming line with no
        /// stored counterpart, or whose stored counterpart is null, keeps its own value.
        /// </summary>
        private static void CompleteActionSupportSupplyPersistence(Common.Action.Action actionToComplete, List<Common.Action.Action> actionsInDb)
        {
            // Null and empty supply lists are treated alike: there is nothing to complete.
            if (actionToComplete.ActionSupplies == null ||
                !actionToComplete.ActionSupplies.Any())
            {
                return;
            }

            // If several stored actions share the Id, the first one is used; no stored match
            // leaves the incoming action untouched.
            Common.Action.Action actionInDb = actionsInDb.FirstOrDefault(item => Equals(item.Id, actionToComplete.Id));
            if (actionInDb == null ||
                actionInDb.ActionSupplies == null ||
                !actionInDb.ActionSupplies.Any())
            {
                return;
            }

            foreach (ActionSupply actionSupply in actionToComplete.ActionSupplies)
            {
                if (actionSupply.ActionSupportProdFacts == null ||
                    !actionSupply.ActionSupportProdFacts.Any())
                {
                    continue;
                }

                // The first stored supply with the same product is paired with this incoming
                // supply; any later stored duplicates are ignored.
                ActionSupply actionSupplyInDb = actionInDb.ActionSupplies.FirstOrDefault(item => Equals(item.ProdFactId, actionSupply.ProdFactId));
                if (actionSupplyInDb == null ||
                    actionSupplyInDb.ActionSupportProdFacts == null)
                {
                    continue;
                }

                // When no stored support line carries a persistence value there is nothing to
                // copy, so the per-support matching is skipped for this supply.
                if (!actionSupplyInDb.ActionSupportProdFacts.Exists(item => item.Persistence.HasValue))
                {
                    continue;
                }

                foreach (ActionSupportSupply actionSupportSupply in actionSupply.ActionSupportProdFacts)
                {
                    // Support lines are paired by SupportId, and the first stored line with that
                    // id wins.
                    ActionSupportSupply actionSupportSupplyInDb = actionSupplyInDb.ActionSupportProdFacts.FirstOrDefault(item => Equals(item.SupportId, actionSupportSupply.SupportId));
                    if (actionSupportSupplyInDb == null)
                    {
                        continue;
                    }

                    if (!actionSupportSupplyInDb.Persistence.HasValue)
                    {
                        continue;
                    }

                    // Example: stored S1 has Persistence 14 and the incoming S1 has null, so the
                    // incoming S1 becomes 14; a stored S2 with no value leaves the incoming S2 as
                    // it was.
                    actionSupportSupply.Persistence = actionSupportSupplyInDb.Persistence;
                }
            }
        }

        /// <summary>
        /// Turns an exception raised while updating an action into an ERROR violation on that
        /// action's ProdFactId property. The kind is always FKViolation. Key and constraint
        /// exceptions get a resource-keyed message parameterised with the start date, which must
        /// have a value; any other exception passes its raw message.
        /// </summary>
        private static void ComputeImportActionException(ref BusinessResult updatedBusinessResult, Common.Action.Action actionToUpdate, Exception e)
        {
            if (e is Common.DalTools.PrimaryKeyException
                || e is System.Data.ConstraintException)
            {
                updatedBusinessResult.EntitiesRef[actionToUpdate].PropertiesRef["ProdFactId"].Violations.Add(
                    BusinessErrorKindsPV.SQL.FKViolation,
                    BusinessViolationLevel.ERROR,
                    "Core.Import.WizardImportForm.LogActionError",
                    actionToUpdate.ActionDescription.StartingDate.Value.ToShortDateString());
            }
            else
            {
                updatedBusinessResult.EntitiesRef[actionToUpdate].PropertiesRef["ProdFactId"].Violations.Add(
                    BusinessErrorKindsPV.SQL.FKViolation,
                    BusinessViolationLevel.ERROR,
                    e.Message);
            }
        }

        /// <summary>
        /// Adds to the incoming action every stored plot whose SupportId it does not already have,
        /// so plots absent from the import are kept. Incoming plots are never removed, and nothing
        /// changes when no stored action has the same Id.
        /// </summary>
        private static void CompleteActionSupport(Common.Action.Action actionToComplete, List<Common.Action.Action> actionsInDB)
        {
            Common.Action.Action actionInDb = actionsInDB.FirstOrDefault(item => Equals(item.Id, actionToComplete.Id));
            if (actionInDb != null)
            {
                foreach (ActionPlot actionPlot in actionInDb.ActionPlots)
                {
                    // The SupportId projection is re-evaluated for each stored plot, so plots
                    // appended earlier in this loop count too, and two stored plots with one
                    // SupportId are added once.
                    if (!actionToComplete.ActionPlots.Select(item => item.SupportId).Contains(actionPlot.SupportId))
                    {
                        actionToComplete.ActionPlots.Add(actionPlot);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list holding the action's id when the update result has no violations, and an
        /// empty list otherwise. In the failure case, the violations are given import wording
        /// before the caller reports them.
        /// </summary>
        private static List<Guid> ComputeActionUpdateMessageViolation(
                                                                      BusinessResult updatedBusinessResult,
                                                                      Common.Action.Action actionToUpdate)
        {
            var listActionsIds = new List<Guid>();
            if (!updatedBusinessResult.HasViolations())
            {
                listActionsIds.Add(actionToUpdate.Id);
            }
            else
            {
                BusinessViolationCollection businessViolations = updatedBusinessResult.AllViolations();
                for (int i = 0; i < businessViolations.Count; i++)
                {
                    // Only an exact match on the first resource key is rewritten; the new text
                    // combines the start date and the operation name.
                    if (businessViolations[i].IdResource[0] == "Core.Action.Message.ActionSupportSupplyFKSupply")
                    {
                        businessViolations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ActionSupplyExist", actionToUpdate.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToUpdate.ActionDescription.OperationId).Value);
                    }
                }
            }

            return listActionsIds;
        }

        /// <summary>
        /// Checks and adds each imported action on its own, so one failing action does not stop the
        /// others. The returned ids cover only actions whose own result ended without violations.
        /// Everything, including fertilizing results, is merged into the caller's businessResult.
        /// </summary>
        private static List<Guid> AddActions(List<Common.Action.Action> sendAdded,
                                             BusinessResult businessResult,
                                             ActionDalService actionDalService,
                                             FertiService fertiService)
        {
            var ids = new List<Guid>();
            foreach (Common.Action.Action actionToAdd in sendAdded)
            {
                BusinessResult addedBusinessResult;
                // A fresh one-element collection per action, because the DAL and the fertilizing
                // service take collections.
                var actions = new ActionCollection();
                // CheckAction creates the per-action result and may also change the action, for
                // example its plot ids, drench volume and quantities.
                CheckAction(actionToAdd, out addedBusinessResult);
                actions.Add(actionToAdd);

                // An action that failed its checks is never written, but still falls through to
                // the message rewriting and merge below.
                if (!addedBusinessResult.HasViolations())
                {
                    try
                    {
                        // The Plots info level and the import flag are passed to the DAL add.
                        var actionFilter = new ActionFilter
                                           {
                                               FilterInfoLevels = FilterInfoLevels.Plots,
                                               IsLaunchImport = true
                                           };
                        int actionAdded;
                        // Without supplies, the action is written directly with no fertilizing
                        // calculation.
                        if (actionToAdd.ActionSupplies.IsNullOrEmpty())
                        {
                            actionDalService.AddActions(actions, actionFilter, null, addedBusinessResult, out actionAdded);
                        }
                        else
                        {
                            // Fertilizing values are calculated before the write. Their result is
                            // merged into the shared result rather than the per-action one, so its
                            // violations do not remove this action's id from the returned list.
                            BusinessResult<ActionCollection> actionsWithPlotSupportResult = fertiService.CalcFertilizingActions(actions, null, null, false);
                            businessResult.Merge(actionsWithPlotSupportResult);
                            actionDalService.AddActions(actions, actionFilter, null, addedBusinessResult, out actionAdded);
                            // Plot results are stored only after a successful write, using the
                            // calculated actions and the SupportIds of this action's plots.
                            if (addedBusinessResult.IsSuccess)
                            {
                                fertiService.UpdateActionPlotResults(actionsWithPlotSupportResult.Value, actionToAdd.ActionPlots.Select(a => a.SupportId).ToList(), null, businessResult);
                            }
                        }

                        // The fertilizer-content check runs on both branches and reports into the
                        // shared result only.
                        businessResult.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(new HashSet<Guid>(actions.Select(a => a.Id))));
                    }
                    catch (Exception e)
                    {
                        // Same classification as ComputeImportActionException, but recorded on the
                        // per-action result so the action is excluded from the returned ids and
                        // the loop continues with the next one.
                        if (e is Common.DalTools.PrimaryKeyException || e is System.Data.ConstraintException)
                        {
                            addedBusinessResult.EntitiesRef[actionToAdd].PropertiesRef["ProdFactId"].Violations.Add(
                                BusinessErrorKindsPV.SQL.FKViolation,
                                BusinessViolationLevel.ERROR,
                                "Core.Import.WizardImportForm.LogActionError",
                                actionToAdd.ActionDescription.StartingDate.Value.ToShortDateString());
                        } else
                        {
                            addedBusinessResult.EntitiesRef[actionToAdd].PropertiesRef["ProdFactId"].Violations.Add(
                                BusinessErrorKindsPV.SQL.FKViolation,
                                BusinessViolationLevel.ERROR,
                                e.Message);
                        }
                    }
                }

                if (!addedBusinessResult.HasViolations())
                {
                    ids.Add(actionToAdd.Id);
                }
                else
                {
                    // Rewriting happens before the merge below, so the shared result carries the
                    // import-specific wording.
                    ComputeActionAddMessageViolation(actionToAdd, addedBusinessResult);
                }

                businessResult.Merge(addedBusinessResult);
            }

            return ids;
        }

        /// <summary>
        /// Replaces the message of violations whose first resource key is one of four known keys
        /// with import wording naming the action's date and operation. Any other violation keeps
        /// its message.
        /// </summary>
        private static void ComputeActionAddMessageViolation(Common.Action.Action actionToAdd, BusinessResult addedBusinessResult)
        {
            BusinessViolationCollection businessViolations = addedBusinessResult.AllViolations();
            for (int i = 0; i < businessViolations.Count; i++)
            {
                if (businessViolations[i].IdResource[0] == "Core.Action.Message.ErrorEndingDate")
                {
                    // An end-date error reported on StartingDate quotes the start date; any other
                    // property quotes EndingDate, which then must have a value.
                    if (businessViolations[i].PropertyName == "StartingDate")
                    {
                        businessViolations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ActionDateError", actionToAdd.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToAdd.ActionDescription.OperationId).Value);
                    }
                    else
                    {
                        businessViolations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ActionDateError", actionToAdd.ActionDescription.EndingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToAdd.ActionDescription.OperationId).Value);
                    }
                }
                else if (businessViolations[i].IdResource[0] == "Core.Action.Message.SupportIdRequired")
                {
                    // A missing support id is reported with the start date.
                    businessViolations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogActionSupportError", actionToAdd.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToAdd.ActionDescription.OperationId).Value);
                }
                else if (businessViolations[i].IdResource[0] == "Core.Action.Message.TooBig")
                {
                    // Raised by CheckAction's size check.
                    businessViolations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ActionTooBig", actionToAdd.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToAdd.ActionDescription.OperationId).Value);
                }
                else if (businessViolations[i].IdResource[0] == "Core.Action.Message.SameSurfaceUnitsRequired")
                {
                    // The surface-unit error keeps the same date-and-operation format.
                    businessViolations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.SurfaceUnitsError", actionToAdd.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToAdd.ActionDescription.OperationId).Value);
                }
            }
        }

        /// <summary>
        /// Runs staged validations of one imported action into a new result. After the first two
        /// checks, each stage runs only if nothing so far has produced a violation, so usually only
        /// the earliest failing stage is reported. The method also changes the action: it fills
        /// plot ids, replaces supplies, converts the drench volume and may zero quantities.
        /// </summary>
        private static void CheckAction(Common.Action.Action actionToCheck, out BusinessResult checkBusinessResult)
        {
            BusinessResult<bool> unitKindChangedResult;
            var actionRuleService = new ActionRuleService();
            var actionRules = new ActionRule();
            checkBusinessResult = new BusinessResult();
            var actions = new ActionCollection();

            // A duplicated recognition id is recorded on the RecognitionId property, and the size
            // check below still runs.
            if (!CheckRecognitionIdUnicity(actionToCheck))
            {
                checkBusinessResult.Violations.Add(new BusinessViolation(
                                                                                 BusinessErrorKindsPV.FieldRef.Consistency,
                                                                                 string.Empty,
                                                                                 null,
                                                                                 "RecognitionId",
                                                                                 BusinessViolationLevel.ERROR)
                                                   {
                                                       Message = ApplicationResources.Instance.GetString("Core.Import.Message.RecognitionIdDuplication", actionToCheck.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToCheck.ActionDescription.OperationId).Value)
                                                   });
            }

            // Each plot's PlotId is resolved from its SupportId before any rule runs; the lookup
            // result's Value is used directly.
            for (int i = 0; i < actionToCheck.ActionPlots.Count; i++)
            {
                actionToCheck.ActionPlots[i].PlotId = IEDalService.GetPlotId(actionToCheck.ActionPlots[i].SupportId).Value;
            }

            actions.Add(actionToCheck);

            // vérification de la taille
            ActionDomainSettingsDalService actionDomainSettingsDalService = new ActionDomainSettingsDalService();
            BusinessResult settingsBusinessResult;
            // Global domain settings are loaded on every call, and any loading violations count
            // against the action.
            ActionDomainSettings actionDomainSettings = (ActionDomainSettings)actionDomainSettingsDalService.LoadSettings(PVContextLevel.GLOBAL, null, out settingsBusinessResult);
            checkBusinessResult.Merge(settingsBusinessResult);
            if (!ActionRule.CheckSize(actionToCheck, actionDomainSettings))
            {
                checkBusinessResult.AddError(() => actionToCheck, BusinessErrorKinds.FieldRef.FieldRefBase, "Core.Action.Message.TooBig");
            }

            if (!checkBusinessResult.HasViolations())
            {
                BusinessResult externalThirdKindConsistencyResult;
                // The shared action rules run on a one-element collection and write to their own
                // result, so messages can be rewritten before merging.
                actionRuleService.CheckActions(actions, null, out externalThirdKindConsistencyResult, true);
                // Violations are detected by substring match on the localized message, four levels
                // deep in the entity and property tree, and then rewritten with the action's date
                // and operation.
                if (externalThirdKindConsistencyResult.EntitiesRef.SelectMany(item => item.PropertiesRef).SelectMany(item => item.EntityChildRef).SelectMany(item => item.PropertiesRef).SelectMany(item => item.Violations).Any(item => item.Message.Contains(ApplicationResources.Instance.GetString("Core.Action.Message.ExternalThirdKindConsistency"))))
                {
                    foreach (BusinessViolation violation in externalThirdKindConsistencyResult.EntitiesRef.SelectMany(item => item.PropertiesRef).SelectMany(item => item.EntityChildRef).SelectMany(item => item.PropertiesRef).SelectMany(item => item.Violations).Where(item => item.Message.Contains(ApplicationResources.Instance.GetString("Core.Action.Message.ExternalThirdKindConsistency"))).ToList())
                    {
                        violation.Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.WrongExternalThirdKindOnAction", actionToCheck.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToCheck.ActionDescription.OperationId).Value);
                    }
                }

                // The import status check is merged with the consistency result, and both are
                // added to the action's result together.
                externalThirdKindConsistencyResult.Merge(ActionRuleService.CheckStatusInImport(actionToCheck));
                checkBusinessResult.Merge(externalThirdKindConsistencyResult);
            }

            if (!checkBusinessResult.HasViolations())
            {
                // Only the two recognised harvest/crop messages are turned into new
                // BotanicalSpecies violations; nothing else from this result is carried over. If
                // both appear, the missing-crop case wins.
                BusinessResult businessResult = ActionRuleService.CheckCoherenceBetweenActionHarvestBotanicalSpeciesAndPlotCrop(actionToCheck);
                if (businessResult.Violations.Any(item => item.Message.Contains("Core.Action.NoPlotCropOnPlotWithHarvestAction")))
                {
                    var violation = new BusinessViolation(BusinessErrorKindsPV.FieldRef.Consistency, string.Empty, null, "BotanicalSpecies",BusinessViolationLevel.ERROR)
                                    {
                                        Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.NoPlotCropOnPlotWithHarvestAction", actionToCheck.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToCheck.ActionDescription.OperationId).Value)
                                    };
                    checkBusinessResult.Violations.Add(violation);
                }
                else if (businessResult.Violations.Any(item => item.Message.Contains("Core.Action.WrongPlotCropOnPlotWithHarvestAction")))
                {
                    var violation = new BusinessViolation(BusinessErrorKindsPV.FieldRef.Consistency, string.Empty, null, "BotanicalSpecies", BusinessViolationLevel.ERROR)
                                    {
                                        Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.WrongPlotCropOnPlotWithHarvestAction", actionToCheck.ActionDescription.StartingDate.Value.ToShortDateString() + " " + IEDalService.GetOperationName(actionToCheck.ActionDescription.OperationId).Value)
                                    };
                    checkBusinessResult.Violations.Add(violation);
                }
            }

            if (!checkBusinessResult.HasViolations())
            {
                // The per-action rules write straight into checkBusinessResult.
                actionRules.CheckAction(actionToCheck, false, checkBusinessResult);
            }

            // vérification coherence entre la main d'oeuvre travail de sol et la main d'oeuvre de ses outils pour les actions travail du sol
            if (!checkBusinessResult.HasViolations())
                ActionRuleService.CheckCoherenceBetweenActionFarmGroupAndActionElementFarmGroup(actionToCheck, checkBusinessResult);

            if (!checkBusinessResult.HasViolations())
            {
                // Every harvest is checked even after one fails, but the unit check runs only
                // while no violation exists.
                foreach (ActionHarvest harvest in actionToCheck.ActionHarvests)
                {
                    actionRules.CheckActionHarvest(harvest, checkBusinessResult);
                    if (!checkBusinessResult.HasViolations() && ActionRuleService.CheckActionHarvestUnit(harvest, null, checkBusinessResult))
                    {
                        // When the harvest unit check returns true, the first movement of the
                        // first support line gets quantity 0; at least one of each is assumed.
                        harvest.ActionSupportProdFacts[0].HarvestMovements[0].Quantity = 0;
                    }
                }
            }

            if (!checkBusinessResult.HasViolations())
            {
                // On a une actionSupply par intrant
                SupplyRuleService supplyRuleService = new SupplyRuleService();
                // Supplies are replaced by the service's output before any supply rule runs.
                actionToCheck.ActionSupplies = IEDalService.UpdateNotrecognizeTreatmentKind(actionToCheck.ActionSupplies);

                // Ensures the conversion happens at most once per call, even with several
                // supplies.
                bool drenchVolumeConverted = false;
                foreach (ActionSupply actionSupply in actionToCheck.ActionSupplies)
                {
                    // A zero or negative drench volume is left unconverted, and so is any volume
                    // once a violation exists.
                    if (!drenchVolumeConverted && !checkBusinessResult.HasViolations() && actionToCheck.ActionDescription.DrenchVolume > 0)
                    {
                        decimal drenchVolume = decimal.MinusOne;
                        // Unit settings and conversion-factor errors are reported into the
                        // action's result.
                        var unitSettings = UnitSettingsDalService.Load(null, checkBusinessResult);
                        decimal conversionValue = UnitHelperService.GetConvertionValue(unitSettings.SprayVolumeUnitId, null, checkBusinessResult);
                        // The imported drench volume is divided by the conversion factor of the
                        // configured spray volume unit, e.g. 200 with a factor of 100 becomes 2.
                        // This runs once per action, whatever the number of supplies.
                        drenchVolume = actionToCheck.ActionDescription.DrenchVolume / conversionValue;
                        // The converted value is written back onto the action, so checking the
                        // same object again would divide it a second time.
                        actionToCheck.ActionDescription.DrenchVolume = drenchVolume;
                        drenchVolumeConverted = true;
                    }

                    // Once a violation appears, the remaining supplies are skipped.
                    if (!checkBusinessResult.HasViolations())
                    {
                        actionRules.CheckActionSupply(actionSupply, checkBusinessResult);

                        // The unit-kind check uses only the first support line's UnitId, on a
                        // Supply built with just Id and unit.
                        if (!checkBusinessResult.HasViolations() && actionSupply.ActionSupportProdFacts.Count > 0)
                        {
                            unitKindChangedResult = supplyRuleService.CheckUnitKindChanged(new Common.Supply.Supply
                                                                                                        {
                                                                                                            Id = actionSupply.ProdFactId,
                                                                                                            SupplyDescription =
                                                                                                            new SupplyDescription
                                                                                                            {
                                                                                                                UnitId
                                                                                                                    = actionSupply.ActionSupportProdFacts[0].UnitId
                                                                                                            }
                                                                                                        });
                            // A changed unit kind zeroes the quantity on every support line of
                            // this supply.
                            if (unitKindChangedResult.Value)
                            {
                                foreach (ActionSupportSupply actionSupplyCommon in actionSupply.ActionSupportProdFacts)
                                {
                                    actionSupplyCommon.Quantity = 0;
                                }
                            }

                            // Merged whether or not the unit kind changed, so any violations from
                            // the check are kept.
                            checkBusinessResult.Merge(unitKindChangedResult);
                        }
                    }
                }
            }
        }
    }
}

/*
 * Turns fertilisation diagnosis results into warnings and violations on a BusinessResult. Each one
 * is attached to a stub Plot, FertiPlot or Action that holds only the ids needed to address a
 * property path. The intake-dose and ferti-ceiling passes first find exceeded plots with the
 * IsIntakeDoseExcedeed and IsFertiCeilingExcedeed predicates, then load those plots' action supply
 * rows through FertiDiagnosisDalService, then flag the actions whose rows carry an exceeded
 * element. The plot-level passes and the crop comparisons record, in a shared dictionary keyed by
 * plot or ferti plot id, which detail levels (actions, environment, crop) each plot has warnings
 * on. ConsolidatePlotBusinessViolation and ConsolidateFertiPlotBusinessViolation read that
 * dictionary afterwards and pick one summary message per plot. The remaining methods map single
 * diagnoses, spreading-day restrictions and date checks onto entity properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Engine.Diagnosis;
using Action = Lanlavik.PV.Common.Action;
using Math = Lanlavik.Math;

namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    // The type, not the namespace Lanlavik.PV.Engine.Diagnosis that the name finds first from here.
    using Diagnosis = Lanlavik.PV.Engine.Entities.Diagnosis;

    /// <summary>
    /// Classe de calcul de l'état des données à partir d'un diagnostic
    /// </summary>
    public class FertiDiagnosisBusinessResultGenerator : DiagnosisBusinessResultGeneratorBase
    {
        #region FertiAction Warning Message

        /// <summary>
        /// Adds an N warning on a support's organic N intake dose for every support of an action
        /// whose plot exceeds its allowed nitrogen dose. Rows are grouped by action, then by
        /// supply, then by exceeded plot. For each action a stub Action is rebuilt whose
        /// ActionSupplies and ActionSupportProdFacts indexes match the positions named in each
        /// warning path. When no comparison is exceeded, businessResult is returned as received.
        /// </summary>
        internal static BusinessResult CreateIntakeDoseActionBusinessResult(FertiActionSupportSupplyCollection fertiActionSupportSupplies, IntakeDoseComparisonCollection intakeDoseComparisons, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(intakeDoseComparisons, "intakeDoseComparisons");

            // This first test is run without a supply row, so it is plot-wide and sums intakes of
            // every status; the per-row test further down narrows it to supports whose own row
            // still exceeds.
            var excedeedPlotIds = intakeDoseComparisons.Where(item => IsIntakeDoseExcedeed(item)).Select(item => item.PlotId).ToList();
            if (!excedeedPlotIds.Any())
            {
                return businessResult;
            }

            List<Guid> foundPlotIds;
            FertiActionSupportSupplyCollection fertiActionSupportSuppliesForAction;

            // Distinct action ids are materialised first, so each action is processed once however
            // many supply rows it has.
            foreach (Guid actionId in fertiActionSupportSupplies.Select(item => item.ActionId).Distinct().ToList())
            {
                fertiActionSupportSuppliesForAction = new FertiActionSupportSupplyCollection(fertiActionSupportSupplies.Where(item => item.ActionId == actionId));
                if (fertiActionSupportSuppliesForAction.Any())
                {
                    // Only plots that both belong to this action and were flagged can yield a
                    // warning; the order of this list sets the order of entries in
                    // ActionSupportProdFacts.
                    foundPlotIds = excedeedPlotIds.Intersect(fertiActionSupportSuppliesForAction.Select(item => item.PlotId)).Distinct().ToList(); //liste les PlotId de l'action qui sont dans les apports excédentaires

                    List<Guid> supplyIds = fertiActionSupportSuppliesForAction.Select(item => item.SupplyId).Distinct().ToList();

                    // The stub holds only ids; it lets the warning expression name a property path
                    // that businessResult resolves to this action, supply and support.
                    Action.Action action = new Action.Action { Id = actionId, ActionSupplies = new ActionSupplyCollection() };

                    // supplyPosition is raised at the end of each supply iteration, so while
                    // warnings for a supply are built it equals that supply's index in
                    // action.ActionSupplies.
                    int supplyPosition = 0;
                    foreach (var supplyId in supplyIds)
                    {
                        ActionSupply actionSupply = new ActionSupply()
                        {
                            ProdFactId = supplyId,
                            ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportSupply>()
                        };
                        action.ActionSupplies.Add(actionSupply);
                        // plotPosition is raised only after a support entry has been added, so at
                        // warning time it equals that entry's index in ActionSupportProdFacts, and
                        // plots that do not qualify leave no gap.
                        int plotPosition = 0;
                        foreach (var plotId in foundPlotIds)
                        {
                            var intakeDoseComparison = intakeDoseComparisons.FirstOrDefault(item => item.PlotId == plotId);
                            FertiElements fertiElements;
                            var fertiActionSupportSupply = fertiActionSupportSupplies.FirstOrDefault(item => item.ActionId == actionId && item.SupplyId == supplyId && item.PlotId == plotId);
                            // Re-tests the plot with this row's status and coefficients. A plot
                            // exceeded overall is still skipped for a row whose status-filtered N
                            // sum stays within the dose, or whose supply has no N content or no N
                            // coefficient.
                            if (fertiActionSupportSupply != null && IsIntakeDoseExcedeed(intakeDoseComparison, fertiActionSupportSupply, out fertiElements))
                            {
                                Guid supportId = fertiActionSupportSupply.SupportId;
                                // The support id is used both as SupportId and as
                                // ActionSupportProdFactId of the entry.
                                ActionSupportSupply actionSupportSupply = new ActionSupportSupply()
                                {
                                    SupportId = supportId,
                                    ActionSupportProdFactId = supportId,
                                    ProdFactId = supplyId
                                };
                                actionSupply.ActionSupportProdFacts.Add(actionSupportSupply);

                                // fertiElements can only carry the N bit here, because
                                // IsIntakeDoseExcedeed sets no other element, so only N ever
                                // reaches the warning below.
                                foreach (FertiElements element in EnumHelperPV.GetAllSelectedItems(fertiElements, false))
                                {
                                    // Parameters are plot name, crop name, surface with two
                                    // decimals, element name, the plot's intake for the element
                                    // summed over all statuses and rounded to units, and the raw
                                    // dose before intakes rounded to units. The intake here is
                                    // unfiltered, unlike the status-filtered sum used for the
                                    // test. The First calls cannot miss, since the element is only
                                    // flagged when a dose entry with a value exists for it.
                                    object[] messageParameters = new object[] {
                                            fertiActionSupportSupply.PlotName,
                                            fertiActionSupportSupply.CropName,
                                            fertiActionSupportSupply.SurfaceHa.ToString("0.00", CultureInfo.CurrentCulture),
                                            element.ToString(),
                                            System.Math.Round(intakeDoseComparison.IntakeDoses.Where(item => item.FertiElements == element).Sum(item => item.IntakeDoseValue), 0).ToString("0", CultureInfo.CurrentCulture),
                                            System.Math.Round(intakeDoseComparison.DosesBeforeIntakes.First(item => item.FertiElement == element).Value.Value, 0).ToString("0", CultureInfo.CurrentCulture)
                                        };

                                    if (element == FertiElements.N)
                                    {
                                        int businessErrorKind;
                                        string message;

                                        if ((fertiActionSupportSupply.ActionStatus == ActionStatuses.Future || fertiActionSupportSupply.ActionStatus == ActionStatuses.Standin)
                                            && intakeDoseComparison.DosesBeforeIntakes.First(item => item.FertiElement == element).CorrectedRemains != null)
                                        {
                                            businessErrorKind = BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarningWithCorrectedDose;
                                            message = "Engine.Diagnosis.Fertilizing.Message.ActionSupportSupplyExcedeedIntakeDose_CorrectedDose";
                                            messageParameters[5] = CalcCorrectedDoseBeforeIntake(intakeDoseComparison.DosesBeforeIntakes.First(item => item.FertiElement == element)).ToString("0", CultureInfo.CurrentCulture);
                                        }
                                        else
                                        {
                                            businessErrorKind = BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning;
                                            message = "Engine.Diagnosis.Fertilizing.Message.ActionSupportSupplyExcedeedIntakeDose";
                                        }

                                        // The shared messageParameters array is passed as built;
                                        // for the corrected variant its sixth slot has already
                                        // been replaced above.
                                        businessResult.AddWarning(() => action.ActionSupplies[supplyPosition].ActionSupportProdFacts[plotPosition].ActionOrganicIntakeDoseN, businessErrorKind, message, messageParameters);
                                    }
                                }

                                plotPosition++;
                            }
                        }

                        supplyPosition++;
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Flags every plot that exceeds its allowed nitrogen dose and, under it, each action whose
        /// supply rows still exceed when tested with their own status. With manageInfoLevel false
        /// the plot-level field warning is added here. With it true the plot is only recorded in
        /// warningPlotInfoLevels, and ConsolidatePlotBusinessViolation later adds the field warning
        /// for a None level and the actions-tab message for an Actions level. If the supply load
        /// fails, its errors are merged and the method returns.
        /// </summary>
        internal static BusinessResult CreateIntakeDosePlotBusinessResult(IntakeDoseComparisonCollection intakeDoseComparisons, BusinessResult businessResult, bool manageInfoLevel, Dictionary<Guid, PlotInfoLevels> warningPlotInfoLevels)
        {
            ParameterHelper.CheckNullParameter(intakeDoseComparisons, "intakeDoseComparisons");

            var excedeedPlotIds = intakeDoseComparisons.Where(item => IsIntakeDoseExcedeed(item)).Select(item => item.PlotId).ToList();
            if (!excedeedPlotIds.Any())
            {
                return businessResult;
            }

            // Supply rows are loaded for the exceeded plots only; merging the loader's result lets
            // its errors end the method here.
            BusinessResult<FertiActionSupportSupplyCollection> fertiActionSupportSupplies = FertiDiagnosisDalService.LoadFertiActionSupportSupplies(excedeedPlotIds);
            businessResult.Merge(fertiActionSupportSupplies);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            FertiActionSupportSupplyCollection fertiActionSupportSuppliesForPlot;

            foreach (var excedeedPlotId in excedeedPlotIds)
            {
                // The stub plot gets an empty description so an N excess can store its
                // CorrectedRemains there.
                var plot = new Plot { Id = excedeedPlotId, PlotDescription = new PlotDescription() };

                fertiActionSupportSuppliesForPlot = new FertiActionSupportSupplyCollection(fertiActionSupportSupplies.Value.Where(item => item.PlotId == excedeedPlotId));

                if (!manageInfoLevel)
                {
                    businessResult.AddWarning(() => plot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.WarningField");
                }
                // Registers the plot with the None level, so a plot none of whose actions qualify
                // still appears in the dictionary.
                AddWarningPlotInfoLevel(plot.Id, PlotInfoLevels.None, warningPlotInfoLevels);

                // When the plot has any supply rows, the Actions level is recorded at the end even
                // if none of them qualify and plot.Actions stays empty.
                if (fertiActionSupportSuppliesForPlot.Any())
                {
                    plot.Actions = new ActionCollection();
                    foreach (FertiActionSupportSupply fertiActionSupportSupply in fertiActionSupportSuppliesForPlot)
                    {
                        // The comparison lookup depends only on the plot, so every row gets the
                        // same entry. A row is kept when its own status-filtered N intake exceeds
                        // the dose and its supply carries N with an N coefficient.
                        var intakeDoseComparison = intakeDoseComparisons.FirstOrDefault(item => item.PlotId == excedeedPlotId);
                        FertiElements fertiElements;
                        if (intakeDoseComparison != null && IsIntakeDoseExcedeed(intakeDoseComparison, fertiActionSupportSupply, out fertiElements))
                        {
                            if (fertiElements.HasFlag(FertiElements.N))
                            {
                                // The last qualifying row sets CorrectedRemains, and that one
                                // value picks the message variant for every action of this plot
                                // below.
                                plot.PlotDescription.CorrectedRemains = intakeDoseComparison.DosesBeforeIntakes.FirstOrDefault(fev => fev.FertiElement == FertiElements.N)?.CorrectedRemains;
                            }

                            // An action with several qualifying supply rows on the plot is added
                            // once per row, so plot.Actions can hold the same id more than once.
                            plot.Actions.Add(new Action.Action { Id = fertiActionSupportSupply.ActionId });
                        }
                    }

                    foreach (Action.Action action in plot.Actions)
                    {
                        // FindIndex returns the first entry with this id, so repeated ids resolve
                        // to the same child reference; the check for an existing IntakeDoseWarning
                        // keeps that child to one violation.
                        if (businessResult.EntitiesRef[plot].PropertiesRef["Actions"].EntityChildRef[plot.Actions[plot.Actions.FindIndex(item => item.Id == action.Id)]].Violations.FirstOrDefault(x => x.ErrorKind == BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning) == null)
                        {
                            string message = "Engine.Diagnosis.Fertilizing.Message.ActionExcedeedIntakeDose";
                            if (plot.PlotDescription.CorrectedRemains != null)
                            {
                                message = "Engine.Diagnosis.Fertilizing.Message.ActionExcedeedIntakeDose_CorrectedDose";
                            }
                            // The violation uses the "_CorrectedDose" message key when the plot
                            // has corrected remains, and the plain key otherwise.
                            businessResult.EntitiesRef[plot].PropertiesRef["Actions"].EntityChildRef[plot.Actions[plot.Actions.FindIndex(item => item.Id == action.Id)]].Violations.Add(BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, BusinessViolationLevel.Normal, message);
                        }
                    }

                    AddWarningPlotInfoLevel(plot.Id, PlotInfoLevels.Actions, warningPlotInfoLevels);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Ferti plot counterpart of CreateIntakeDosePlotBusinessResult. It uses the same
        /// exceeded-plot detection and supply load, but each plot id is first translated to its
        /// ferti plot id, and plots without one are skipped. Action violations use error kind 0 and
        /// are added without looking for an existing one. Ferti plot ids, not plot ids, key
        /// warningFertiPlotInfoLevels.
        /// </summary>
        internal static BusinessResult CreateIntakeDoseFertiPlotBusinessResult(
            IntakeDoseComparisonCollection intakeDoseComparisons,
            BusinessResult businessResult,
            bool manageInfoLevel,
            Dictionary<Guid, PlotInfoLevels> warningFertiPlotInfoLevels)
        {
            ParameterHelper.CheckNullParameter(intakeDoseComparisons, "intakeDoseComparisons");

            var excedeedPlotIds = intakeDoseComparisons.Where(item => IsIntakeDoseExcedeed(item)).Select(item => item.PlotId).ToList();
            if (!excedeedPlotIds.Any())
            {
                return businessResult;
            }

            BusinessResult<FertiActionSupportSupplyCollection> fertiActionSupportSupplies = FertiDiagnosisDalService.LoadFertiActionSupportSupplies(excedeedPlotIds);
            businessResult.Merge(fertiActionSupportSupplies);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // Loads the plot-to-ferti-plot id map; a failed load, a null map or an empty map ends
            // the method, since no ferti plot could be addressed.
            BusinessResult<Dictionary<Guid, Guid>> fertiPlotIdsWithPlotIds = FertiDiagnosisDalService.GetFertiPlotIdsWithPlotIds(excedeedPlotIds);
            businessResult.Merge(fertiPlotIdsWithPlotIds);

            if (!businessResult.IsSuccess || fertiPlotIdsWithPlotIds.Value == null || !fertiPlotIdsWithPlotIds.Value.Any())
            {
                return businessResult;
            }

            FertiActionSupportSupplyCollection fertiActionSupportSuppliesForPlot;

            foreach (var excedeedPlotId in excedeedPlotIds)
            {
                // TryGetValue leaves fertiPlotId as default(Guid) when the plot has no mapping.
                fertiPlotIdsWithPlotIds.Value.TryGetValue(excedeedPlotId, out Guid fertiPlotId);

                if (!fertiPlotId.IsNullOrEmpty())
                {
                    var fertiPlot = new FertiPlot { Id = fertiPlotId, FertiPlotDescription = new FertiPlotDescription() };

                    fertiActionSupportSuppliesForPlot = new FertiActionSupportSupplyCollection(fertiActionSupportSupplies.Value.Where(item => item.PlotId == excedeedPlotId));

                    if (!manageInfoLevel)
                    {
                        businessResult.AddWarning(() => fertiPlot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.WarningField");
                    }
                    AddWarningPlotInfoLevel(fertiPlot.Id, PlotInfoLevels.None, warningFertiPlotInfoLevels);

                    if (fertiActionSupportSuppliesForPlot.Any())
                    {
                        fertiPlot.Actions = new ActionCollection();
                        foreach (FertiActionSupportSupply fertiActionSupportSupply in fertiActionSupportSuppliesForPlot)
                        {
                            IntakeDoseComparison intakeDoseComparison = intakeDoseComparisons.FirstOrDefault(item => item.PlotId == excedeedPlotId);
                            // Same per-row test as for plots; which elements were exceeded is
                            // discarded, since the ferti plot stores no corrected remains.
                            if (intakeDoseComparison != null && IsIntakeDoseExcedeed(intakeDoseComparison, fertiActionSupportSupply, out _))
                            {
                                fertiPlot.Actions.Add(new Action.Action { Id = fertiActionSupportSupply.ActionId });
                            }
                        }

                        foreach (Action.Action action in fertiPlot.Actions)
                        {
                            // Repeated action ids resolve to the first matching child, so an
                            // action with several qualifying rows receives one violation per row
                            // on that child.
                            businessResult.EntitiesRef[fertiPlot].PropertiesRef["Actions"].EntityChildRef[fertiPlot.Actions[fertiPlot.Actions.FindIndex(item => item.Id == action.Id)]]
                                .Violations.Add(0, BusinessViolationLevel.Normal, "Engine.Diagnosis.Fertilizing.Message.ActionExcedeedIntakeDose");
                        }

                        AddWarningPlotInfoLevel(fertiPlot.Id, PlotInfoLevels.Actions, warningFertiPlotInfoLevels);
                    }
                }
            }

            return businessResult;
        }
        #endregion

        /// <summary>
        /// Emits the summary warnings per plot from the levels gathered by the plot-level and
        /// crop-comparison passes. A level equal to None gives the field warning, and a Crop bit
        /// adds the crop-tab warning under the HarvestingDateWarning kind. Environment and Actions
        /// together give the combined message, and either one alone gives its own message. Example:
        /// a plot recorded with Actions by the intake-dose pass and then with Environment by the
        /// ceiling pass gets only WarningActionAndEnvironmentField for those two bits.
        /// </summary>
        internal static void ConsolidatePlotBusinessViolation(Dictionary<Guid, PlotInfoLevels> warningPlotInfoLevels, BusinessResult businessResult)
        {
            // Without a dictionary no levels were gathered, so nothing is consolidated.
            if (warningPlotInfoLevels == null)
            {
                return;
            }

            Plot plot;

            foreach (var plotId in warningPlotInfoLevels.Keys)
            {
                // Each summary warning targets a fresh stub plot that carries only the id.
                plot = new Plot { Id = plotId };
                if (warningPlotInfoLevels[plotId] == PlotInfoLevels.None)
                {
                    businessResult.AddWarning(() => plot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.WarningField");
                }
                if (warningPlotInfoLevels[plotId].HasFlag(PlotInfoLevels.Crop))
                {
                    businessResult.AddWarning(() => plot, BusinessErrorKindsPV.FertiDiagnosis.HarvestingDateWarning, "Engine.Diagnosis.Fertilizing.Message.TabCropDiagnosisWarning");
                }

                if (warningPlotInfoLevels[plotId].HasFlag(PlotInfoLevels.Environment) && warningPlotInfoLevels[plotId].HasFlag(PlotInfoLevels.Actions))
                {
                    businessResult.AddWarning(() => plot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.WarningActionAndEnvironmentField");
                }
                else if (warningPlotInfoLevels[plotId].HasFlag(PlotInfoLevels.Environment))
                {
                    businessResult.AddWarning(() => plot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.WarningEnvironmentField");
                }
                else if (warningPlotInfoLevels[plotId].HasFlag(PlotInfoLevels.Actions))
                {
                    businessResult.AddWarning(() => plot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.TabActionsDiagnosisWarning");
                }
            }
        }

        /// <summary>
        /// Ferti plot counterpart of ConsolidatePlotBusinessViolation, keyed by ferti plot id. It
        /// has no Crop branch, so crop levels recorded for ferti plots add no summary warning here.
        /// </summary>
        internal static void ConsolidateFertiPlotBusinessViolation(Dictionary<Guid, PlotInfoLevels> warningFertiPlotInfoLevels, BusinessResult businessResult)
        {
            if (warningFertiPlotInfoLevels == null)
            {
                return;
            }

            FertiPlot fertiPlot;

            foreach (var plotId in warningFertiPlotInfoLevels.Keys)
            {
                fertiPlot = new FertiPlot { Id = plotId };
                if (warningFertiPlotInfoLevels[plotId] == PlotInfoLevels.None)
                {
                    businessResult.AddWarning(() => fertiPlot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.WarningField");
                }

                if (warningFertiPlotInfoLevels[plotId].HasFlag(PlotInfoLevels.Environment) && warningFertiPlotInfoLevels[plotId].HasFlag(PlotInfoLevels.Actions))
                {
                    businessResult.AddWarning(() => fertiPlot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.WarningActionAndEnvironmentField");
                }
                else if (warningFertiPlotInfoLevels[plotId].HasFlag(PlotInfoLevels.Environment))
                {
                    businessResult.AddWarning(() => fertiPlot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.WarningEnvironmentField");
                }
                else if (warningFertiPlotInfoLevels[plotId].HasFlag(PlotInfoLevels.Actions))
                {
                    businessResult.AddWarning(() => fertiPlot, BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarning, "Engine.Diagnosis.Fertilizing.Message.TabActionsDiagnosisWarning");
                }
            }
        }

        #region FertiAction Ceiling Warning Message

        /// <summary>
        /// For each action, flags the action's plots whose supply rows carry an element over the
        /// plot's ferti ceiling. The mineral, organic and total flags and the element set are
        /// unions over all the action's exceeded plots. A row is therefore kept when any of those
        /// plots exceeded the total ceiling, or the ceiling of the row's own fertiliser kind. Each
        /// kept plot becomes an ActionPlot of a stub action and gets a FertiCeilingWarning on its
        /// PlotId.
        /// </summary>
        internal static BusinessResult CreateFertiCeilingActionBusinessResult(
            FertiActionSupportSupplyCollection fertiActionSupportSupplies,
            Dictionary<Guid, FertiCeilingSummaryCollection> fertiCeilingSummaries,
            BusinessResult businessResult)
        {
            int i;
            Action.Action action;
            List<Guid> foundPlotIds;
            bool isMineralExcedeed, isOrganicExcedeed, isTotalExcedeed;
            FertiElements fertiElements;
            FertiActionSupportSupply fertiActionSupportSupply;

            foreach (Guid actionId in fertiActionSupportSupplies.Select(item => item.ActionId).Distinct().ToList())
            {
                var plotIds = fertiActionSupportSupplies.Where(item => item.ActionId == actionId).Select(item => item.PlotId).Distinct().ToList();
                if (plotIds.Any())
                {
                    // The list holds only this action's plots that have a ceiling summary and
                    // exceed it; plots missing from fertiCeilingSummaries are ignored.
                    foundPlotIds = IsFertiCeilingExcedeed(plotIds, fertiCeilingSummaries, out isMineralExcedeed, out isOrganicExcedeed, out isTotalExcedeed, out fertiElements);
                    if (foundPlotIds.Any()) //liste les plotIds du Ferticeiling de l'action qui sont excedeé
                    {
                        action = new Action.Action { Id = actionId, ActionPlots = new ActionPlotCollection() };
                        i = 0;
                        foreach (var plotId in foundPlotIds)
                        {
                            // Only the first row for this action and plot is tested, so that row's
                            // fertiliser kind decides the mineral or organic branch for the plot.
                            fertiActionSupportSupply = fertiActionSupportSupplies.FirstOrDefault(item => item.ActionId == actionId && item.PlotId == plotId);
                            // checkCoefficients is false, so N counts whenever the supply has N
                            // content, even without an N coefficient.
                            if (fertiActionSupportSupply != null && IsExcedeed(fertiActionSupportSupply, fertiElements, false))
                            {
                                if (isTotalExcedeed
                                    || (isMineralExcedeed && fertiActionSupportSupply.FertilizerKind == FertilizerKinds.Mineral)
                                    || (isOrganicExcedeed && fertiActionSupportSupply.FertilizerKind == FertilizerKinds.Organic))
                                {
                                    // i is raised only after an ActionPlot is added, so the
                                    // warning path's index always points at the entry just added.
                                    action.ActionPlots.Add(new ActionPlot { PlotId = plotId });
                                    businessResult.AddWarning(
                                        () => action.ActionPlots[i].PlotId,
                                        BusinessErrorKindsPV.FertiDiagnosis.FertiCeilingWarning,
                                        "Engine.Diagnosis.Fertilizing.Message.ActionPlotExcedeedFertiCeiling");
                                    i++;
                                }
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        internal static BusinessResult CreateFertiCeilingPlotBusinessResult(
             Dictionary<Guid, FertiCeilingSummaryCollection> fertiCeilingSummaries,
             ActionStatuses actionStatus,
             BusinessResult businessResult,
             bool manageInfoLevel,
             Dictionary<Guid, PlotInfoLevels> warningPlotInfoLevels)
        {
            Plot plot;
            bool isMineralExcedeed, isOrganicExcedeed, isTotalExcedeed;
            FertiElements fertiElements;

            List<Guid> plotIds = new List<Guid>();

            // This scan only decides which plots to load; its flags are discarded and recomputed
            // in the second scan.
            foreach (Guid plotId in fertiCeilingSummaries.Keys)
            {
                if (IsFertiCeilingExcedeed(fertiCeilingSummaries[plotId]))
                {
                    plotIds.Add(plotId);
                }
            }

            BusinessResult<FertiActionSupportSupplyCollection> fertiActionSupportSupplies = FertiDiagnosisDalService.LoadFertiActionSupportSupplies(plotIds);
            businessResult.Merge(fertiActionSupportSupplies);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            foreach (Guid plotId in fertiCeilingSummaries.Keys)
            {
                if (IsFertiCeilingExcedeed(fertiCeilingSummaries[plotId], out isMineralExcedeed, out isOrganicExcedeed, out isTotalExcedeed, out fertiElements))
                {
                    // The stub plot carries empty Actions and PlotSpecifications so the warning
                    // paths below can address both.
                    plot = new Plot { Id = plotId, PlotDescription = new PlotDescription(), Actions = new ActionCollection(), PlotSpecifications = new List<PlotSpecification>() };

                    FertiActionSupportSupplyCollection fertiActionSupportSuppliesForPlot = new FertiActionSupportSupplyCollection(fertiActionSupportSupplies.Value.Where(item => item.PlotId == plotId));
                    if (fertiActionSupportSuppliesForPlot.Any())
                    {
                        // A total excess takes rows of every fertiliser kind, because Undefined
                        // turns the kind filter off. Otherwise only rows of the exceeded kind are
                        // taken, or both kinds when mineral and organic each exceed.
                        if (isTotalExcedeed)
                        {
                            AddExcedeedPlotActions(plot, fertiActionSupportSuppliesForPlot, actionStatus, FertilizerKinds.Undefined, fertiElements);
                        }
                        else
                        {
                            if (isMineralExcedeed)
                            {
                                AddExcedeedPlotActions(plot, fertiActionSupportSuppliesForPlot, actionStatus, FertilizerKinds.Mineral, fertiElements);
                            }
                            if (isOrganicExcedeed)
                            {
                                AddExcedeedPlotActions(plot, fertiActionSupportSuppliesForPlot, actionStatus, FertilizerKinds.Organic, fertiElements);
                            }
                        }
                    }

                    if (!manageInfoLevel)
                    {
                        businessResult.AddWarning(() => plot, BusinessErrorKindsPV.FertiDiagnosis.FertiCeilingWarning, "Engine.Diagnosis.Fertilizing.Message.WarningField");
                    }

                    if (actionStatus == ActionStatuses.Future)
                    {
                        // This warning uses error kind 0 on the PlotSpecifications property.
                        businessResult.AddWarning(() => plot.PlotSpecifications, 0, "Engine.Diagnosis.Fertilizing.Message.FieldExcedeedFertiCeiling");
                    }

                    foreach (Action.Action action in plot.Actions)
                    {
                        // Skips actions whose child entry already holds a FertiCeilingWarning in
                        // businessResult, so each action keeps at most one ceiling violation.
                        if (businessResult.EntitiesRef[plot].PropertiesRef["Actions"].EntityChildRef[plot.Actions[plot.Actions.FindIndex(item => item.Id == action.Id)]].Violations.FirstOrDefault(x => x.ErrorKind == BusinessErrorKindsPV.FertiDiagnosis.FertiCeilingWarning) == null)
                        {
                            businessResult.EntitiesRef[plot].PropertiesRef["Actions"].EntityChildRef[plot.Actions[plot.Actions.FindIndex(item => item.Id == action.Id)]].Violations.Add(BusinessErrorKindsPV.FertiDiagnosis.FertiCeilingWarning, BusinessViolationLevel.Normal, "Engine.Diagnosis.Fertilizing.Message.ActionExcedeedFertiCeiling");
                        }
                    }

                    if (actionStatus == ActionStatuses.Future)
                    {
                        AddWarningPlotInfoLevel(plot.Id, PlotInfoLevels.Environment, warningPlotInfoLevels);
                    }

                    // The Actions level is recorded only when at least one action was kept. A plot
                    // with no qualifying action records only Environment, or nothing at all when
                    // actionStatus is not Future.
                    if (plot.Actions.Any())
                    {
                        AddWarningPlotInfoLevel(plot.Id, PlotInfoLevels.Actions, warningPlotInfoLevels);
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Ferti plot counterpart of CreateFertiCeilingPlotBusinessResult. Rows are kept by
        /// fertiliser kind and exceeded element only, with no status filter. The PlotSpecifications
        /// warning and the Environment level follow ActionStatuses.Planned instead of Future.
        /// Action violations use error kind 0 and are added without looking for an existing one.
        /// </summary>
        internal static BusinessResult CreateFertiCeilingFertiPlotBusinessResult(
            Dictionary<Guid, FertiCeilingSummaryCollection> fertiCeilingSummaries,
            ActionStatuses actionStatus,
            BusinessResult businessResult,
            bool manageInfoLevel,
            Dictionary<Guid, PlotInfoLevels> warningPlotInfoLevels)
        {
            FertiPlot fertiPlot;
            bool isMineralExcedeed, isOrganicExcedeed, isTotalExcedeed;
            FertiElements fertiElements;

            List<Guid> plotIds = new List<Guid>();

            foreach (Guid plotId in fertiCeilingSummaries.Keys)
            {
                if (IsFertiCeilingExcedeed(fertiCeilingSummaries[plotId]))
                {
                    plotIds.Add(plotId);
                }
            }

            BusinessResult<FertiActionSupportSupplyCollection> fertiActionSupportSupplies = FertiDiagnosisDalService.LoadFertiActionSupportSupplies(plotIds);
            businessResult.Merge(fertiActionSupportSupplies);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // The id map is requested for every summarised plot, exceeded or not, unlike the
            // supply load above.
            BusinessResult<Dictionary<Guid, Guid>> fertiPlotIdsWithPlotIds = FertiDiagnosisDalService.GetFertiPlotIdsWithPlotIds(fertiCeilingSummaries.Keys.ToList());
            businessResult.Merge(fertiPlotIdsWithPlotIds);

            // A failed load or an empty map ends the method, since no ferti plot could be
            // addressed.
            if (!businessResult.IsSuccess || fertiPlotIdsWithPlotIds.Value.IsNullOrEmpty())
            {
                return businessResult;
            }

            foreach (Guid plotId in fertiCeilingSummaries.Keys)
            {
                fertiPlotIdsWithPlotIds.Value.TryGetValue(plotId, out Guid fertiPlotId);

                // A plot without a mapped ferti plot is skipped before its ceiling flags are
                // computed.
                if (!fertiPlotId.IsNullOrEmpty() && IsFertiCeilingExcedeed(fertiCeilingSummaries[plotId], out isMineralExcedeed, out isOrganicExcedeed, out isTotalExcedeed, out fertiElements))
                {
                    fertiPlot = new FertiPlot { Id = fertiPlotId, FertiPlotDescription = new FertiPlotDescription(), PlotSpecifications = new List<PlotSpecification>(), Actions = new ActionCollection() };

                    FertiActionSupportSupplyCollection fertiActionSupportSuppliesForPlot = new FertiActionSupportSupplyCollection(fertiActionSupportSupplies.Value.Where(item => item.PlotId == plotId));
                    if (fertiActionSupportSuppliesForPlot.Any())
                    {
                        if (isTotalExcedeed)
                        {
                            AddExcedeedFertiPlotActions(fertiPlot, fertiActionSupportSuppliesForPlot, FertilizerKinds.Undefined, fertiElements);
                        }
                        else
                        {
                            if (isMineralExcedeed)
                            {
                                AddExcedeedFertiPlotActions(fertiPlot, fertiActionSupportSuppliesForPlot, FertilizerKinds.Mineral, fertiElements);
                            }
                            if (isOrganicExcedeed)
                            {
                                AddExcedeedFertiPlotActions(fertiPlot, fertiActionSupportSuppliesForPlot, FertilizerKinds.Organic, fertiElements);
                            }
                        }
                    }

                    if (!manageInfoLevel)
                    {
                        businessResult.AddWarning(() => fertiPlot, BusinessErrorKindsPV.FertiDiagnosis.FertiCeilingWarning, "Engine.Diagnosis.Fertilizing.Message.WarningField");
                    }

                    if (actionStatus == ActionStatuses.Planned)
                    {
                        businessResult.AddWarning(() => fertiPlot.PlotSpecifications, 0, "Engine.Diagnosis.Fertilizing.Message.FieldExcedeedFertiCeiling");
                    }

                    foreach (Action.Action action in fertiPlot.Actions)
                    {
                        businessResult.EntitiesRef[fertiPlot].PropertiesRef["Actions"].EntityChildRef[fertiPlot.Actions[fertiPlot.Actions.FindIndex(item => item.Id == action.Id)]].Violations.Add(0, BusinessViolationLevel.Normal, "Engine.Diagnosis.Fertilizing.Message.ActionExcedeedFertiCeiling");
                    }

                    if (actionStatus == ActionStatuses.Planned)
                    {
                        AddWarningPlotInfoLevel(fertiPlot.Id, PlotInfoLevels.Environment, warningPlotInfoLevels);
                    }

                    if (fertiPlot.Actions.Any())
                    {
                        AddWarningPlotInfoLevel(fertiPlot.Id, PlotInfoLevels.Actions, warningPlotInfoLevels);
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Records a detail level for a plot: the key is added with the given level the first time,
        /// and otherwise the level is OR-ed in unless HasFlag already reports it. A null dictionary
        /// makes the call do nothing, which is how callers run without level tracking. Example:
        /// Actions followed by Environment leaves Actions|Environment, which
        /// ConsolidatePlotBusinessViolation turns into the combined message.
        /// </summary>
        internal static void AddWarningPlotInfoLevel(Guid plotId, PlotInfoLevels newWarningPlotInfoLevel, Dictionary<Guid, PlotInfoLevels> warningPlotInfoLevels)
        {
            if (warningPlotInfoLevels != null)
            {
                if (!warningPlotInfoLevels.ContainsKey(plotId))
                {
                    warningPlotInfoLevels.Add(plotId, newWarningPlotInfoLevel);
                }
                else if (!warningPlotInfoLevels[plotId].HasFlag(newWarningPlotInfoLevel))
                {
                    warningPlotInfoLevels[plotId] |= newWarningPlotInfoLevel;
                }
            }
        }

        private static void AddExcedeedPlotActions(Plot plot, FertiActionSupportSupplyCollection fertiActionSupportSupplies, ActionStatuses actionStatus, FertilizerKinds fertilizerKind, FertiElements fertiElements)
        {
            foreach (FertiActionSupportSupply fertiActionSupportSupply in fertiActionSupportSupplies.Where(item => fertilizerKind == FertilizerKinds.Undefined || item.FertilizerKind == fertilizerKind))
            {
                if (IsExcedeed(fertiActionSupportSupply, fertiElements, false))
                {
                    if (fertiActionSupportSupply.ActionStatus == actionStatus ||
                        (fertiActionSupportSupply.ActionStatus == ActionStatuses.Standin && actionStatus == ActionStatuses.Realized))
                    {
                        if (!plot.Actions.Any(item => item.Id == fertiActionSupportSupply.ActionId))
                        {
                            plot.Actions.Add(new Action.Action { Id = fertiActionSupportSupply.ActionId });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same selection as AddExcedeedPlotActions, but with no status filter, and the actions go
        /// on a ferti plot.
        /// </summary>
        private static void AddExcedeedFertiPlotActions(FertiPlot fertiPlot, FertiActionSupportSupplyCollection fertiActionSupportSupplies, FertilizerKinds fertilizerKind, FertiElements fertiElements)
        {
            foreach (FertiActionSupportSupply fertiActionSupportSupply in fertiActionSupportSupplies.Where(item => fertilizerKind == FertilizerKinds.Undefined || item.FertilizerKind == fertilizerKind))
            {
                if (IsExcedeed(fertiActionSupportSupply, fertiElements, false) && !fertiPlot.Actions.Any(item => item.Id == fertiActionSupportSupply.ActionId))
                {
                    fertiPlot.Actions.Add(new Action.Action { Id = fertiActionSupportSupply.ActionId });
                }
            }
        }

        /// <summary>
        /// True when the supply has positive content of at least one exceeded element. With
        /// checkCoefficients true, N also needs HasNCoefficient; P and K never depend on a
        /// coefficient. Example: NContent 0 and PContent 12 with elements N|P give true through P;
        /// with elements N only they give false.
        /// </summary>
        private static bool IsExcedeed(FertiActionSupportSupply fertiActionSupportSupply, FertiElements excedeedFertiElements, bool checkCoefficients)
        {
            bool result = false;

            if ((fertiActionSupportSupply.NContent > 0 && excedeedFertiElements.HasFlag(FertiElements.N) && (!checkCoefficients || fertiActionSupportSupply.HasNCoefficient)) ||
                (fertiActionSupportSupply.PContent > 0 && excedeedFertiElements.HasFlag(FertiElements.P)) ||
                (fertiActionSupportSupply.KContent > 0 && excedeedFertiElements.HasFlag(FertiElements.K)))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Convenience overload that keeps only the yes/no answer and discards the kind flags and
        /// elements.
        /// </summary>
        internal static bool IsFertiCeilingExcedeed(FertiCeilingSummaryCollection fertiCeilingSummaries)
        {
            return IsFertiCeilingExcedeed(fertiCeilingSummaries, out var isMineralExcedeed, out var isOrganicExcedeed, out var isTotalExcedeed, out var fertiElements);
        }

        /// <summary>
        /// Plot-wide test: with no supply row, the N intake is summed over every status and no
        /// content or coefficient check applies.
        /// </summary>
        internal static bool IsIntakeDoseExcedeed(IntakeDoseComparison intakeDoseComparison)
        {
            return IsIntakeDoseExcedeed(intakeDoseComparison, null, out FertiElements fertiElements);
        }

        /// <summary>
        /// Sets the N bit when the nitrogen intake, rounded to units, is above the larger of the
        /// method's permitted dose and the corrected dose before intakes. Which intakes are summed
        /// depends on the row's status, or takes all of them without a row. When a row is given,
        /// the bit is then cleared unless the supply has N content and an N coefficient. A null
        /// comparison returns false with None.
        /// </summary>
        internal static bool IsIntakeDoseExcedeed(IntakeDoseComparison intakeDoseComparison, FertiActionSupportSupply fertiActionSupportSupply, out FertiElements fertiElements)
        {
            decimal intakeDoseValue;
            bool result = false;
            fertiElements = FertiElements.None;

            if (intakeDoseComparison == null)
            {
                return result;
            }

            // Every enum value is visited, but only N is evaluated, so P and K intakes never make
            // this test true.
            foreach (FertiElements fertiElement in Enum.GetValues(typeof(FertiElements)))
            {
                if (fertiElement == FertiElements.N)
                {
                    //calcul de l'apport d'azote en fonction du statut de l'action
                    if (fertiActionSupportSupply != null && (fertiActionSupportSupply.ActionStatus == ActionStatuses.Future || fertiActionSupportSupply.ActionStatus == ActionStatuses.Planned))
                    {
                        // Future and planned rows compare only the intakes of their own status.
                        intakeDoseValue = intakeDoseComparison.IntakeDoses.Where(item => item.FertiElements == fertiElement
                                                                              && item.ActionStatus == fertiActionSupportSupply.ActionStatus).Sum(item => item.IntakeDoseValue);
                    }
                    else if (fertiActionSupportSupply?.ActionStatus == ActionStatuses.Standin)
                    {
                        intakeDoseValue = intakeDoseComparison.IntakeDoses.Where(item => item.FertiElements == fertiElement
                                                                              && (item.ActionStatus == ActionStatuses.Future || item.ActionStatus == ActionStatuses.Standin)).Sum(item => item.IntakeDoseValue);
                    }
                    else
                    {
                        // Without a row, or for any other status, all N intakes of the plot are
                        // summed.
                        intakeDoseValue = intakeDoseComparison.IntakeDoses.Where(item => item.FertiElements == fertiElement).Sum(item => item.IntakeDoseValue);
                    }

                    var doseBeforeIntakes = intakeDoseComparison.DosesBeforeIntakes.FirstOrDefault(item => item.FertiElement == fertiElement);
                    // With no dose entry for the element, or an entry without a value, the element
                    // is not flagged however large the intake.
                    if (doseBeforeIntakes != null)
                    {
                        if (doseBeforeIntakes.Value.HasValue)
                        {
                            var permittedDose = GetPermittedDose(doseBeforeIntakes.MethodCode);
                            var correctedDoseBeforeIntake = CalcCorrectedDoseBeforeIntake(doseBeforeIntakes);
                            // Example: a method permitting 50 with a corrected dose of 30 gives a
                            // threshold of 50. An intake of 50.4 rounds to 50 and is not above it,
                            // while 50.6 rounds to 51 and is flagged. System.Math.Round defaults
                            // to rounding halves to even, so 50.5 also gives 50.
                            var doseBeforeIntake = System.Math.Max(permittedDose, correctedDoseBeforeIntake);
                            if (System.Math.Round(intakeDoseValue, 0) > System.Math.Round(doseBeforeIntake, 0))
                            {
                                fertiElements |= fertiElement;
                            }
                        }
                    }
                }
            }

            // checkCoefficients is true here, so a row whose supply lacks N content or an N
            // coefficient drops the N bit even if the dose is exceeded.
            if (fertiActionSupportSupply != null && !IsExcedeed(fertiActionSupportSupply, fertiElements, true))
            {
                fertiElements = FertiElements.None;
            }

            if (fertiElements != FertiElements.None)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns the dose before intakes adjusted for remains, as a rounded int. A missing or
        /// zero value gives 0, and missing corrected remains give the rounded value itself.
        /// Otherwise the result is value + remains after winter − corrected remains, with both
        /// remains divided by AppCoeffUse when it is set.
        /// </summary>
        private static int CalcCorrectedDoseBeforeIntake(FertiElementValue doseBeforeIntakes)
        {
            if (!doseBeforeIntakes.Value.HasValue || doseBeforeIntakes.Value.Value == decimal.Zero)
            {
                return 0;
            }

            if (!doseBeforeIntakes.CorrectedRemains.HasValue)
            {
                return (int)Math.Round(Math.RoundKind.Symmetric, doseBeforeIntakes.Value.Value, 0);
            }

            decimal correctedDoseBeforeIntake;
            if (doseBeforeIntakes.AppCoeffUse.HasValue)
            {
                // Example: Value 120, RemainsAfterWinter 30, CorrectedRemains 50, AppCoeffUse 0.5
                // give 120 + 60 − 100 = 80; a missing RemainsAfterWinter counts as 0.
                correctedDoseBeforeIntake =
                    doseBeforeIntakes.Value.Value
                    + (doseBeforeIntakes.RemainsAfterWinter ?? 0) / doseBeforeIntakes.AppCoeffUse.Value
                    - doseBeforeIntakes.CorrectedRemains.Value / doseBeforeIntakes.AppCoeffUse.Value;
            }
            else
            {
                correctedDoseBeforeIntake =
                    doseBeforeIntakes.Value.Value
                    + (doseBeforeIntakes.RemainsAfterWinter ?? 0)
                    - doseBeforeIntakes.CorrectedRemains.Value;
            }

            return Math.Max(0, (int)Math.Round(Math.RoundKind.Symmetric, correctedDoseBeforeIntake, 0));
        }

        /// <summary>
        /// Returns 50 for the GBRET prairie method code and 0 for any other. The code is trimmed
        /// and upper-cased before a case-insensitive compare, so surrounding spaces and letter case
        /// do not matter. methodCode must not be null, since Trim is called on it.
        /// </summary>
        internal static decimal GetPermittedDose(string methodCode)
        {
            if (string.Equals(methodCode.Trim().ToUpperInvariant(), FertiMethodCode.GBRET_PRAIRIE, StringComparison.OrdinalIgnoreCase))
            {
                return new decimal(50); // autorisation d'un apport de 50 pour les prairies (Méthode GBRET Prairie)
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Tests each listed plot that has a ceiling summary and returns the exceeded ones. The out
        /// flags and elements are the union over all returned plots, so a flag raised by one plot
        /// holds for the whole list. Plots with no summary entry are skipped; an empty input gives
        /// an empty list with every flag false.
        /// </summary>
        internal static List<Guid> IsFertiCeilingExcedeed(
            List<Guid> plotIds,
            Dictionary<Guid, FertiCeilingSummaryCollection> fertiCeilingSummaries,
            out bool isMineralExcedeed,
            out bool isOrganicExcedeed,
            out bool isTotalExcedeed,
            out FertiElements fertiElements)
        {
            //liste les plotIds du Ferticeiling qui sont excedeé
            bool tmpIsMineralExcedeed, tmpIsOrganicExcedeed, tmpIsTotalExcedeed;
            FertiElements fertilElements;

            List<Guid> foundPlotIds = new List<Guid>();
            isMineralExcedeed = false;
            isOrganicExcedeed = false;
            isTotalExcedeed = false;
            fertiElements = FertiElements.None;

            foreach (var plotId in plotIds)
            {
                if (fertiCeilingSummaries.ContainsKey(plotId))
                {
                    if (IsFertiCeilingExcedeed(fertiCeilingSummaries[plotId], out tmpIsMineralExcedeed, out tmpIsOrganicExcedeed, out tmpIsTotalExcedeed, out fertilElements))
                    {
                        foundPlotIds.Add(plotId);
                        if (tmpIsMineralExcedeed)
                        {
                            isMineralExcedeed = true;
                        }

                        if (tmpIsOrganicExcedeed)
                        {
                            isOrganicExcedeed = true;
                        }

                        if (tmpIsTotalExcedeed)
                        {
                            isTotalExcedeed = true;
                        }

                        fertiElements |= fertilElements;
                    }
                }
            }

            return foundPlotIds;
        }

        /// <summary>
        /// Per-plot ceiling test. Every summary with crop groups and intake totals compares the
        /// first crop group's ceilings with the totals. The mineral N, P and K intakes are checked
        /// against the Mineral ceilings, the organic intakes against the Organic ceilings, and
        /// mineral plus organic against the Total ceilings. Flags and elements accumulate across
        /// summaries, and the result is true when any flag is raised.
        /// </summary>
        internal static bool IsFertiCeilingExcedeed(FertiCeilingSummaryCollection fertiCeilingSummaries, out bool isMineralExcedeed, out bool isOrganicExcedeed, out bool isTotalExcedeed, out FertiElements fertiElements)
        {
            bool result = false;
            FertiCeilingCropGroup fertiCeilingCropGroup;
            IntakeDoseCollection totalIntakeDose;
            List<FertiElements> fertiElementsList = new List<FertiElements> { };

            isMineralExcedeed = false;
            isOrganicExcedeed = false;
            isTotalExcedeed = false;
            fertiElements = FertiElements.None;

            for (int i = 0; i < fertiCeilingSummaries.Count; i++)
            {
                // Only the crop group at index 0 is compared; any further crop groups are ignored.
                if (fertiCeilingSummaries[i].FertiCeiling.FertiCeilingCropGroups.IsNullOrEmpty())
                {
                    continue;
                }

                fertiCeilingCropGroup = fertiCeilingSummaries[i].FertiCeiling.FertiCeilingCropGroups[0];

                totalIntakeDose = fertiCeilingSummaries[i].TotalIntakeDoses;
                // A summary without intake totals is skipped rather than treated as zero intake.
                if (totalIntakeDose.IsNullOrEmpty())
                {
                    continue;
                }

                //FertilizerKind = Mineral
                if (totalIntakeDose.First(item => item.FertiElements == FertiElements.N && item.FertilizerKind == FertilizerKinds.Mineral).IntakeDoseValue > fertiCeilingCropGroup.MineralN)
                {
                    isMineralExcedeed = true;
                    fertiElementsList.Add(FertiElements.N);
                }

                if (totalIntakeDose.First(item => item.FertiElements == FertiElements.P && item.FertilizerKind == FertilizerKinds.Mineral).IntakeDoseValue > fertiCeilingCropGroup.MineralP)
                {
                    isMineralExcedeed = true;
                    fertiElementsList.Add(FertiElements.P);
                }

                if (totalIntakeDose.First(item => item.FertiElements == FertiElements.K && item.FertilizerKind == FertilizerKinds.Mineral).IntakeDoseValue > fertiCeilingCropGroup.MineralK)
                {
                    isMineralExcedeed = true;
                    fertiElementsList.Add(FertiElements.K);
                }

                //FertilizerKind = Organic
                if (totalIntakeDose.First(item => item.FertiElements == FertiElements.N && item.FertilizerKind == FertilizerKinds.Organic).IntakeDoseValue > fertiCeilingCropGroup.OrganicN)
                {
                    isOrganicExcedeed = true;
                    fertiElementsList.Add(FertiElements.N);
                }

                if (totalIntakeDose.First(item => item.FertiElements == FertiElements.P && item.FertilizerKind == FertilizerKinds.Organic).IntakeDoseValue > fertiCeilingCropGroup.OrganicP)
                {
                    isOrganicExcedeed = true;
                    fertiElementsList.Add(FertiElements.P);
                }

                if (totalIntakeDose.First(item => item.FertiElements == FertiElements.K && item.FertilizerKind == FertilizerKinds.Organic).IntakeDoseValue > fertiCeilingCropGroup.OrganicK)
                {
                    isOrganicExcedeed = true;
                    fertiElementsList.Add(FertiElements.K);
                }

                // Example: ceilings MineralN 100, OrganicN 50 and TotalN 120 with intakes of 90
                // mineral and 40 organic pass both kind checks, but 130 > 120 raises only the
                // total flag, with N.
                if (totalIntakeDose.First(item => item.FertiElements == FertiElements.N && item.FertilizerKind == FertilizerKinds.Organic).IntakeDoseValue
                    + totalIntakeDose.First(item => item.FertiElements == FertiElements.N && item.FertilizerKind == FertilizerKinds.Mineral).IntakeDoseValue > fertiCeilingCropGroup.TotalN)
                {
                    isTotalExcedeed = true;
                    fertiElementsList.Add(FertiElements.N);
                }

                if (totalIntakeDose.First(item => item.FertiElements == FertiElements.P && item.FertilizerKind == FertilizerKinds.Organic).IntakeDoseValue
                    + totalIntakeDose.First(item => item.FertiElements == FertiElements.P && item.FertilizerKind == FertilizerKinds.Mineral).IntakeDoseValue > fertiCeilingCropGroup.TotalP)
                {
                    isTotalExcedeed = true;
                    fertiElementsList.Add(FertiElements.P);
                }

                if (totalIntakeDose.First(item => item.FertiElements == FertiElements.K && item.FertilizerKind == FertilizerKinds.Organic).IntakeDoseValue
                    + totalIntakeDose.First(item => item.FertiElements == FertiElements.K && item.FertilizerKind == FertilizerKinds.Mineral).IntakeDoseValue > fertiCeilingCropGroup.TotalK)
                {
                    isTotalExcedeed = true;
                    fertiElementsList.Add(FertiElements.K);
                }
            }

            // An element may be listed several times, once per failed check and per summary; the
            // list is OR-ed into one set only when some flag is raised.
            if (isMineralExcedeed | isOrganicExcedeed | isTotalExcedeed)
            {
                result = true;
                foreach (FertiElements fertiElement in fertiElementsList.Distinct())
                {
                    fertiElements |= fertiElement;
                }
            }

            return result;
        }
        #endregion

        #region GenerateCalendarPlanAction Error Message

        /// <summary>
        /// Maps one diagnosis onto the property named by WarningEntityProperty. When the action
        /// plot or action description is already in businessResult, the violation goes on that
        /// existing entity reference, and only if the property has no violation yet. Otherwise a
        /// stub action is created and a warning is added through its property path. A supply
        /// warning is added only when the supply is not already present, and any other property
        /// name adds nothing.
        /// </summary>
        internal static void CreateFertiActionDiagnosisBusinessResult(Guid actionId, Guid childId, int errorKind, Diagnosis diagnosis, BusinessResult businessResult)
        {
            // The replacement instance stays local to this call, since the parameter is passed by
            // value.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Looked up once before the switch; only the GrowthStageId and WorkedSurface cases use
            // it.
            EntityRef actionPlotEntityRef = GetActionPlotInBusinessResult(actionId, childId, businessResult);
            EntityRef actionDescriptionEntityRef = null;

            switch (diagnosis.WarningEntityProperty)
            {
                case "Action.ActionPlot.GrowthStageId":
                    if (actionPlotEntityRef != null)
                    {
                        AddViolationInEntityRef(actionPlotEntityRef, "GrowthStageId", errorKind, diagnosis);
                    }
                    else
                    {
                        Action.Action action = CreateActionWithPlot(actionId, childId);
                        businessResult.AddWarning(() => action.ActionPlots[0].GrowthStageId, errorKind, diagnosis.Message);
                    }
                    break;
                case "Action.ActionDescription.BurryingModeId":
                    actionDescriptionEntityRef = GetActionDescriptionInBusinessResult(actionId, businessResult);
                    if (actionDescriptionEntityRef != null)
                    {
                        AddViolationInEntityRef(actionDescriptionEntityRef, "BurryingModeId", errorKind, diagnosis);
                    }
                    else
                    {
                        Action.Action action = CreateAction(actionId);
                        businessResult.AddWarning(() => action.ActionDescription.BurryingModeId, errorKind, diagnosis.Message);
                    }

                    break;
                case "Action.ActionDescription.BurryingDelayId":
                    actionDescriptionEntityRef = GetActionDescriptionInBusinessResult(actionId, businessResult);
                    if (actionDescriptionEntityRef != null)
                    {
                        AddViolationInEntityRef(actionDescriptionEntityRef, "BurryingDelayId", errorKind, diagnosis);
                    }
                    else
                    {
                        Action.Action action = CreateAction(actionId);
                        businessResult.AddWarning(() => action.ActionDescription.BurryingDelayId, errorKind, diagnosis.Message);
                    }
                    break;
                case "Action.ActionSupply.ProdFactId":
                    if (!IsSupplyInBusinessResult(actionId, childId, businessResult))
                    {
                        Action.Action action = CreateActionWithPhyto(actionId, childId);
                        businessResult.AddWarning(() => action.ActionSupplies[0].ProdFactId, errorKind, diagnosis.Message);
                    }
                    break;
                case "Action.ActionPlot.WorkedSurface":
                    if (actionPlotEntityRef != null)
                    {
                        AddViolationInEntityRef(actionPlotEntityRef, "WorkedSurface", errorKind, diagnosis);
                    }
                    else
                    {
                        Action.Action action = CreateActionWithPlot(actionId, childId);
                        businessResult.AddWarning(() => action.ActionPlots[0].WorkedSurface, errorKind, diagnosis.Message);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds the violation only when the property reference exists and holds no violation yet,
        /// so the first diagnosis on a property is kept and later ones are dropped.
        /// </summary>
        private static void AddViolationInEntityRef(EntityRef entityRef, string propertyName, int errorKind, Diagnosis diagnosis)
        {
            if (entityRef.PropertiesRef[propertyName] != null
                && !entityRef.PropertiesRef[propertyName].Violations.Any())
            {
                entityRef.PropertiesRef[propertyName].Violations.Add(errorKind, BusinessViolationLevel.Normal, diagnosis.Message);
            }
        }

        /// <summary>
        /// Adds a StartingDate warning only when the action is not yet in businessResult. The
        /// message key gets the "ReferenceResources." prefix, and its argument is the display text
        /// of the highest-priority restriction in restrictionReason.
        /// </summary>
        internal static void CreateFertiActionSpreadingDaysCheckDiagnosisBusinessResult(Guid actionId, RestrictionReason restrictionReason, Diagnosis diagnosis, BusinessResult businessResult)
        {
            if (!IsActionInBusinessResult(actionId, businessResult))
            {
                Action.Action action = CreateAction(actionId);
                businessResult.AddWarning(() => action.ActionDescription.StartingDate, BusinessErrorKindsPV.FertiDiagnosis.SpreadingDaysWarning, "ReferenceResources." + diagnosis.Message, RestrictionReasonToDisplay(restrictionReason));
            }
        }

        /// <summary>
        /// Adds one StartingDate warning per restriction set in restrictionReason. The loop goes
        /// from NumberOfDaysLeftToAuthorizedPeriodEnd through NumberOfDaysLeftToCatchCropIntakes by
        /// doubling the value, so it relies on those members being single bits with the first below
        /// the last. Nothing is added when the action is already in businessResult.
        /// </summary>
        internal static void CreateFertiActionCatchCropIntakesDateCheckDiagnosisBusinessResult(Guid actionId, RestrictionReason restrictionReason, Diagnosis diagnosis, BusinessResult businessResult)
        {
            if (!IsActionInBusinessResult(actionId, businessResult))
            {
                Action.Action action = CreateAction(actionId);
                for (RestrictionReason restriction = RestrictionReason.NumberOfDaysLeftToAuthorizedPeriodEnd;
                     restriction <= RestrictionReason.NumberOfDaysLeftToCatchCropIntakes;
                     restriction = (RestrictionReason)((int)restriction * 2))
                {
                    // Each visited value is a single bit tested on its own. A reason holding two
                    // of the visited bits yields two warnings, each naming only its own
                    // restriction.
                    if ((restrictionReason & restriction) == restriction)
                    {
                        businessResult.AddWarning(() => action.ActionDescription.StartingDate, BusinessErrorKindsPV.FertiDiagnosis.CatchCropIntakesDateWarning, "ReferenceResources." + diagnosis.Message, RestrictionReasonToDisplay(restriction));
                    }
                }
            }
        }

        #endregion

        #region FertiPlot Error Message

        /// <summary>
        /// Attaches the diagnosis message as a violation on one action under a stub plot; the stub
        /// holds only that action, so FindIndex returns 0.
        /// </summary>
        internal static void CreateFertiPlotDiagnosisBusinessResult(Guid plotId, Guid actionId, int errorKind, Diagnosis diagnosis, BusinessResult businessResult)
        {
            Plot plot = new Plot { Id = plotId };
            plot.Actions = new ActionCollection();
            plot.Actions.Add(new Action.Action { Id = actionId });
            businessResult.EntitiesRef[plot].PropertiesRef["Actions"].EntityChildRef[plot.Actions[plot.Actions.FindIndex(item => item.Id == actionId)]].Violations.Add(errorKind, BusinessViolationLevel.Normal, diagnosis.Message);
        }

        /// <summary>
        /// Warns on the plot crop's harvesting date, passing maxHarvestingDate as the message
        /// argument.
        /// </summary>
        internal static void CreateFertiHarvestingDatePlotDiagnosisBusinessResult(Guid plotId, DateTime maxHarvestingDate, BusinessResult businessResult)
        {
            Plot plot = new Plot { Id = plotId, PlotCrop = new PlotCrop() };
            businessResult.AddWarning(() => plot.PlotCrop.HarvestingDate, BusinessErrorKindsPV.FertiDiagnosis.HarvestingDateWarning, "Engine.Diagnosis.Fertilizing.Message.TooLateHarvestingDateWarning", maxHarvestingDate);
        }

        /// <summary>
        /// Warns on the plot crop's sowing date, passing maxSowingDate as the message argument.
        /// </summary>
        internal static void CreateFertiSowingDatePlotDiagnosisBusinessResult(Guid plotId, DateTime maxSowingDate, BusinessResult businessResult)
        {
            Plot plot = new Plot { Id = plotId, PlotCrop = new PlotCrop() };
            businessResult.AddWarning(() => plot.PlotCrop.SowingDate, BusinessErrorKindsPV.FertiDiagnosis.SowingDateWarning, "Engine.Diagnosis.Fertilizing.Message.TooEarlySowingDateWarning", maxSowingDate);
        }

        /// <summary>
        /// Like CreateFertiPlotDiagnosisBusinessResult, but the message is turned into text here
        /// through ApplicationResources, with the restriction's display text as its argument,
        /// instead of being passed as a key.
        /// </summary>
        internal static void CreateFertiPlotSpreadingDaysCheckDiagnosisBusinessResult(Guid plotId, Guid actionId, RestrictionReason restrictionReason, Diagnosis diagnosis, BusinessResult businessResult)
        {
            Plot plot = new Plot { Id = plotId };
            plot.Actions = new ActionCollection();
            plot.Actions.Add(new Action.Action { Id = actionId });
            var message = ApplicationResources.Instance.GetString("ReferenceResources." + diagnosis.Message, RestrictionReasonToDisplay(restrictionReason));
            businessResult.EntitiesRef[plot].PropertiesRef["Actions"].EntityChildRef[plot.Actions[plot.Actions.FindIndex(item => item.Id == actionId)]].Violations.Add(BusinessErrorKindsPV.FertiDiagnosis.SpreadingDaysWarning, BusinessViolationLevel.Normal, message);
        }

        /// <summary>
        /// Ferti plot variant of the spreading-day check. When the action is not yet in
        /// businessResult, it adds a warning on the stub's only action and merges a
        /// ferti-plot-level violation pointing to the actions tab. The message is resolved to text
        /// before the check, so it is resolved even when nothing is added.
        /// </summary>
        internal static void CreateFertiFertiPlotSpreadingDaysCheckDiagnosisBusinessResult(Guid fertiPlotId, Guid actionId, RestrictionReason restrictionReason, Diagnosis diagnosis, BusinessResult businessResult)
        {
            var fertiPlot = new FertiPlot { Id = fertiPlotId };
            fertiPlot.FertiPlotDescription = new FertiPlotDescription();
            fertiPlot.OADDescription = new OADDescription();
            fertiPlot.PreviousInputDescription = new PreviousInputDescription();
            fertiPlot.Actions = new ActionCollection();
            fertiPlot.Actions.Add(new Action.Action { Id = actionId });
            var message = ApplicationResources.Instance.GetString("ReferenceResources." + diagnosis.Message, RestrictionReasonToDisplay(restrictionReason));

            if (!IsActionInBusinessResult(actionId, businessResult))
            {
                businessResult.AddWarning(() => fertiPlot.Actions[0], BusinessErrorKindsPV.FertiDiagnosis.SpreadingDaysWarning, message);

                BusinessViolationCollection violations = new BusinessViolationCollection();
                violations.Add(BusinessErrorKindsPV.FertiDiagnosis.SpreadingDaysWarning, BusinessViolationLevel.Normal, "Engine.Diagnosis.Fertilizing.Message.TabActionsDiagnosisWarning");
                businessResult.EntitiesRef[fertiPlot].Violations.Merge(violations);
            }
        }

        /// <summary>
        /// Picks one restriction to show, in a fixed priority order, and returns its resource
        /// string. The order is RestrictionFactorStrictlyPositive, DaysAfterCatchCrop,
        /// DaysAfterPreviousInput, ThresholdNitrite, NumberOfDaysLeftToCatchCropIntakes,
        /// CatchCropIntakesDateReached, then NumberOfDaysLeftToAuthorizedPeriodEnd. Example: a
        /// reason with both ThresholdNitrite and DaysAfterPreviousInput shows
        /// DaysAfterPreviousInput. When none of these flags is set, the result is an empty string.
        /// </summary>
        private static string RestrictionReasonToDisplay(RestrictionReason restrictionReason)
        {
            if (restrictionReason.HasFlag(RestrictionReason.RestrictionFactorStrictlyPositive))
            {
                return EnumHelper.GetResourceString(RestrictionReason.RestrictionFactorStrictlyPositive);
            }
            else if (restrictionReason.HasFlag(RestrictionReason.DaysAfterCatchCrop))
            {
                return EnumHelper.GetResourceString(RestrictionReason.DaysAfterCatchCrop);
            }
            else if (restrictionReason.HasFlag(RestrictionReason.DaysAfterPreviousInput))
            {
                return EnumHelper.GetResourceString(RestrictionReason.DaysAfterPreviousInput);
            }
            else if (restrictionReason.HasFlag(RestrictionReason.ThresholdNitrite))
            {
                return EnumHelper.GetResourceString(RestrictionReason.ThresholdNitrite);
            }
            else if (restrictionReason.HasFlag(RestrictionReason.NumberOfDaysLeftToCatchCropIntakes))
            {
                return EnumHelper.GetResourceString(RestrictionReason.NumberOfDaysLeftToCatchCropIntakes);
            }
            else if (restrictionReason.HasFlag(RestrictionReason.CatchCropIntakesDateReached))
            {
                return EnumHelper.GetResourceString(RestrictionReason.CatchCropIntakesDateReached);
            }
            else if (restrictionReason.HasFlag(RestrictionReason.NumberOfDaysLeftToAuthorizedPeriodEnd))
            {
                return EnumHelper.GetResourceString(RestrictionReason.NumberOfDaysLeftToAuthorizedPeriodEnd);
            }

            return "";
        }
        #endregion
        #region Crop Comparison

        /// <summary>
        /// For each crop mismatch, adds a warning on the plot crop id naming both crops, a kind-0
        /// crop-tab violation on the plot itself, and the Crop level. Because of that level,
        /// ConsolidatePlotBusinessViolation later adds its crop-tab warning for the plot when
        /// levels are tracked.
        /// </summary>
        public static void CreateCropComparisonPlotBusinessResult(CropComparisonCollection cropComparisons, BusinessResult businessResult, Dictionary<Guid, PlotInfoLevels> warningPlotInfoLevels)
        {
            foreach (var cropComparison in cropComparisons)
            {
                var plot = new Plot { Id = cropComparison.PlotId, PlotCrop = new PlotCrop(), PlotDescription = new PlotDescription() };
                businessResult.AddWarning(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.FertiDiagnosis.CropWarning, "Engine.Diagnosis.Fertilizing.Message.CropWarning", cropComparison.PlotCropName, cropComparison.FertiPlotCropName);
                businessResult.EntitiesRef[plot].Violations.Add(0, BusinessViolationLevel.Normal, "Engine.Diagnosis.Fertilizing.Message.TabCropDiagnosisWarning");
                AddWarningPlotInfoLevel(plot.Id, PlotInfoLevels.Crop, warningPlotInfoLevels);
            }
        }

        /// <summary>
        /// Ferti plot variant: the warning targets the ferti plot description's crop id, and the
        /// Crop level is keyed by ferti plot id. ConsolidateFertiPlotBusinessViolation has no Crop
        /// branch, so that level adds no summary warning later.
        /// </summary>
        public static void CreateCropComparisonFertiPlotBusinessResult(CropComparisonCollection cropComparisons, BusinessResult businessResult, Dictionary<Guid, PlotInfoLevels> warningPlotInfoLevels)
        {
            foreach (var cropComparison in cropComparisons)
            {
                var fertiPlot = new FertiPlot { Id = cropComparison.FertiPlotId, FertiPlotDescription = new FertiPlotDescription() };
                businessResult.AddWarning(() => fertiPlot.FertiPlotDescription.CropId, BusinessErrorKindsPV.FertiDiagnosis.CropWarning, "Engine.Diagnosis.Fertilizing.Message.CropWarning", cropComparison.PlotCropName, cropComparison.FertiPlotCropName);
                businessResult.EntitiesRef[fertiPlot].Violations.Add(0, BusinessViolationLevel.Normal, "Engine.Diagnosis.Fertilizing.Message.TabCropDiagnosisWarning");
                AddWarningPlotInfoLevel(fertiPlot.Id, PlotInfoLevels.Crop, warningPlotInfoLevels);
            }
        }

        #endregion
    }
}

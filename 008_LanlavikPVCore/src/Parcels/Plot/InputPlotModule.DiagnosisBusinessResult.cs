/*
 * Turns the diagnosis service's business results into what the plot grid shows: each plot's
 * Diagnosis, each action's warning level and tooltip, which diagnosis columns are visible, and the
 * summary message above the grid. DisplayDiagnosisBusinessResult is the entry point. It picks the
 * stored result for the context and stops on blocking errors. Otherwise it hands each plot's
 * entity reference to a generator chosen by diagnosis kind or category; the generators copy
 * violations into a local BusinessResult, which InitBRByPlot and CurrentItemCheckDiagnosisBR then
 * consume. Views in CurrentItems are changed in place. The Ferti diagnosis command and its right
 * are also exposed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;

using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Saisie des parcelles
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Right for the Ferti diagnosis command, read from the diagnosis settings on every get, so
        /// a settings change shows up on the next read.
        /// </summary>
        public Lanlavik.Rights.RightType FertiDiagnosisCommandRightType
        {
            get
            {
                Lanlavik.Rights.RightType rightType = Lanlavik.Rights.RightType.None;
                // Only the exact value 1 enables the command; any other value leaves the right at
                // None.
                if (SettingsManager.GetSettings<Lanlavik.PV.Common.Settings.DiagnosisSettings>().DiagnosisDomainSettings.IsFertiDiagnosisActive == 1)
                {
                    rightType = Lanlavik.Rights.RightType.ViewAndWrite;
                }
                return rightType;
            }
        }

        /// <summary>
        ///  create diagnosis from business result
        /// </summary>
        /// <param name="bvs"></param>
        /// <returns></returns>
        private static Diagnosis MakeDiagnosis(IEnumerable<BusinessViolation> bvs, DiagnosisKind currentDiagnosisKind)
        {
            // With the Mileos flag set, violations whose ErrorKind falls in the range above
            // PVBaseMileosAPI, up to PVBaseMileosAPI + 99, are dropped, except
            // SendAndReceiveError. Example: with a base of B, kind B+5 is dropped, while B itself
            // (the lower bound is strict), B+100 and SendAndReceiveError are kept.
            if (currentDiagnosisKind.HasFlag(DiagnosisKind.Mileos))
            {
                // Items are sorted by Level descending, so the first item is always the most
                // severe; SetPlotViewDiagnosis relies on this when it takes First().
                return new Diagnosis(from item in bvs where !((item.ErrorKind > BusinessErrorKindsPV.PVBaseMileosAPI && item.ErrorKind <= BusinessErrorKindsPV.PVBaseMileosAPI + 99) && item.ErrorKind != MileosAPI.SendAndReceiveError) select MakeDiagnosisItem(item) into item orderby item.Level descending select item);
            }
            return new Diagnosis(from item in bvs select MakeDiagnosisItem(item) into item orderby item.Level descending select item);
        }

        /// <summary>Shows the results of the diagnosis the module shows (<see cref="CurrentDiagnosis"/>) in that context.</summary>
        private void DisplayDiagnosisBusinessResult(DiagnosisContext context)
        {
            // Uses the diagnosis kinds currently active on the module, and isFromLoadActionData
            // defaults to false, so plot diagnoses and the summary message are both refreshed.
            DisplayDiagnosisBusinessResult(context, CurrentDiagnosis);
        }

        /// <summary>
        /// Affiche le résultat des diagnostics dans la grille
        /// </summary>
        private void DisplayDiagnosisBusinessResult(DiagnosisContext context, DiagnosisKind diagnoses, bool isFromLoadActionData = false)
        {
            // Diagnostics
            BusinessResult businessResult = null;

            // Counts plots whose every diagnosed action is a Phyto exclusion; it is subtracted
            // from warningCounter so excluded plots are not announced as alerts.
            int countExcludedPlots = 0;

            // Any context other than ActionList or FieldList leaves businessResult null, and the
            // method ends after the optional Mileos clear.
            if (context == DiagnosisContext.ActionList)
            {
                //c'est le business result issu du diagnostic dans l'écran liste action
                businessResult = _diagnosisBusinessResult;
            }
            else if (context == DiagnosisContext.FieldList)
            {
                // quand on définit le contexte à FieldList ( dans ce module précis), cela veut dire que les messages du diagnostic vont etre affiche
                // sur la grille et non pas sur les actions
                businessResult = _inputDiagnosisBusinessResult;
            }

            // Mileos messages are cleared before the null check, so they are wiped even when there
            // is no result to show.
            if (diagnoses.HasFlag(DiagnosisKind.Mileos))
            {
                this.ClearMileosMessages(null);
            }

            // Nothing else is touched on a null result: columns, summary message and sort keep
            // their previous state.
            if (businessResult is null)
                return;

            // S'il y a des infos bloquantes, on les affiche
            if (businessResult.HasViolations(BusinessViolationLevel.Error))
            {
                // Blocking errors go through the module's standard check and end the method, so no
                // diagnosis column, counter or summary message is updated.
                base.CheckBusinessResult(businessResult);
                return;
            }

            // Sinon, on affiche les éventuels diagnostics des parcelles
            HeaderDiagnosisColumn = PlotRule.GetHeaderDiagnosisColumn(CurrentDiagnosisCategory);

            // The plot diagnosis column is always shown here; the action and specification columns
            // are hidden first and re-enabled only for their categories.
            DisplayDiagnosisColumn = Lanlavik.Rights.RightType.View;
            DisplayActionDiagnosisColumn = Lanlavik.Rights.RightType.None;
            // The per-action column is meaningful only for categories whose violations are
            // attached to actions (Phyto, Ferti, OADPhyto).
            if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Phyto
                || CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Ferti
                || CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.OADPhyto)
            {
                DisplayActionDiagnosisColumn = Lanlavik.Rights.RightType.View;
            }

            // PhytoSpecification is the only category whose column is made writable rather than
            // view-only.
            DisplaySpecificationDiagnosisColumn = Lanlavik.Rights.RightType.None;
            if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.PhytoSpecification)
            {
                DisplaySpecificationDiagnosisColumn = Lanlavik.Rights.RightType.ViewAndWrite;
            }

            // Counts plots given a fresh Diagnosis in this pass; it stays 0 when
            // isFromLoadActionData is true, which yields the no-alert summary if the message were
            // shown.
            int warningCounter = 0;

            // When the result has no warnings the whole per-plot pass is skipped, and the summary
            // below then reports no alert.
            if (businessResult.HasViolations(BusinessViolationLevel.Warning))
            {
                // Collects the per-plot results the generators build; it is passed into and
                // returned from each generator so results from all plots pile up in one instance.
                BusinessResult localBusinessResult = new BusinessResult();
                
                foreach (var entityRef in businessResult.EntitiesRef)
                {
                    // Each entity reference is assumed to carry a Guid under the key "Id"; the
                    // cast throws if the key holds another type.
                    Guid plotId = (Guid)entityRef.IdEntity["Id"];

                    bool hasWarning = false;

                    // Entities with no matching row in CurrentItems are ignored entirely and are
                    // not counted.
                    PlotView currentItem = CurrentItems.FirstOrDefault(item => item.Id == plotId);

                    if (currentItem != null)
                    {
                        // diagnostic du plot
                        if (!isFromLoadActionData)
                        {
                            // Violations are ordered by ErrorKind and deduplicated with
                            // BusinessViolationComparer before being filtered and re-sorted by
                            // level in MakeDiagnosis.
                            currentItem.Diagnosis = MakeDiagnosis(entityRef.Violations.OrderBy(violation => violation.ErrorKind).Distinct(new BusinessViolationComparer()), diagnoses);
                            warningCounter += 1;
                        }

                        // Pac is tested by equality, not as a flag, so a kind that combines Pac
                        // with other flags falls through to the later branches.
                        if (diagnoses == DiagnosisKind.Pac)
                        {
                            localBusinessResult = GeneratePACDataDiagnosisBR(currentItem, entityRef, localBusinessResult);

                            // Clearing the entity's own violations after copying keeps them from
                            // being read again from businessResult, which the OADPhyto check below
                            // relies on for its top-level violations.
                            entityRef.Violations.Clear();
                            continue;
                        }
                        else if (diagnoses.HasFlag(DiagnosisKind.FertiByAction) ||
                            diagnoses.HasFlag(DiagnosisKind.FertiParcelCrop) ||
                            diagnoses.HasFlag(DiagnosisKind.FertiParcelIntervention) ||
                            diagnoses.HasFlag(DiagnosisKind.FertiIrrigation) ||
                            diagnoses.HasFlag(DiagnosisKind.FertiFertilization)
                            )
                        {
                            // Unlike the Pac and specification branches, the Ferti branch leaves
                            // entityRef.Violations intact.
                            localBusinessResult = GenerateFertiDiagnosisBR(currentItem, entityRef, localBusinessResult);
                            continue;
                        }
                        else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.OADPhyto)
                        {
                            // For OADPhyto, plot-level properties and action violations are copied
                            // first, then the Mileos messages are added on top when the Mileos
                            // flag is set.
                            localBusinessResult = GenerateOADPhytoDiagnosisBR(currentItem, entityRef, localBusinessResult);

                            if (diagnoses.HasFlag(DiagnosisKind.Mileos))
                            {
                                localBusinessResult = GenerateOADMileosDiagnosisBR(currentItem, entityRef, localBusinessResult);
                            }
                        }
                        else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.PhytoSpecification)
                        {
                            // Specification violations are consumed here and then cleared from the
                            // source entity, as in the Pac branch.
                            localBusinessResult = GenerateSpecificationDiagnosisBR(currentItem, entityRef, localBusinessResult);
                            entityRef.Violations.Clear();
                            continue;
                        }
                        else
                        {
                            // Default branch (Phyto and other categories): hasWarning is set true
                            // only when SetPlotViewDiagnosis marked the plot as fully excluded,
                            // which is why it increments the excluded count.
                            localBusinessResult.Merge(GenerateActionDiagnosisBR(currentItem, entityRef, CurrentDiagnosisCategory, isFromLoadActionData, out hasWarning));
                            if (hasWarning == true)
                                countExcludedPlots++;
                        }
                    }
                }


                // Only these kinds and categories push the collected results to the grid; for
                // Ferti kinds other than FertiIrrigation, and for the default branch in other
                // categories, localBusinessResult is built but not used here.
                if (diagnoses == DiagnosisKind.Pac || diagnoses.HasFlag(DiagnosisKind.FertiIrrigation) || CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.OADPhyto ||
                    CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Phyto || CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.PhytoSpecification)
                {
                    // Hands the merged per-plot results to the grid.
                    InitBRByPlot(localBusinessResult);

                    // For OADPhyto, unless the kind is exactly Mileos, the top-level violations of
                    // the service result are checked on their own in a fresh BusinessResult, so
                    // entity-level violations are not shown a second time.
                    if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.OADPhyto && diagnoses != DiagnosisKind.Mileos)
                    {
                        BusinessResult lBR = new BusinessResult();
                        lBR.Violations = businessResult.Violations;
                        CheckBusinessResult(lBR);

                    }

                    // The diagnosis of the current row is re-checked only when a current item
                    // exists.
                    if (CurrentItems.CurrentItem != null)
                    {
                        if (IsMapMode)
                        {
                            // In map mode the check also needs a non-empty selection, which covers
                            // a filter that returned no rows.
                            if (CurrentItems.SelectedItems.IsNullOrEmpty() == false)
                            {
                                //on ne vérifie le business result que lorsqu'il y a des items (pour le cas où l'utilisateur aurait sélectionné une fiche de filtre
                                //qui n'a aucun résultat)
                                //le plot.CurrentIem est mis à null dans Plot.SelectedItems
                                CurrentItemCheckDiagnosisBR(CurrentItems.CurrentItem.Id, diagnoses);
                            }
                        }
                        else
                        {
                            // Outside map mode the check is skipped while the current item is
                            // changing, presumably because that change triggers its own check.
                            if (_isCurrentItemChange == false)
                                CurrentItemCheckDiagnosisBR(CurrentItems.CurrentItem.Id, diagnoses);
                        }
                    }
                }
            }
            // A reload of action data leaves the summary message as it was, because warningCounter
            // was never incremented on that path.
            if (!isFromLoadActionData)
            {
                // Example: 5 plots diagnosed, 2 of them fully excluded, gives a count of 3 in the
                // summary; a result of 0 or less shows the no-alert text.
                UpdateDiagnosisMessageTopDataGrid(warningCounter - countExcludedPlots, diagnoses);
            }

            // Re-applies the diagnosis sort last so rows are ordered on the diagnoses just set.
            if (SortByDiagnosisColumn)
            {
                AddSort();
            }
        }
        /// <summary>
        /// Chooses between the alert and no-alert summaries; any count of 0 or below is treated as
        /// no warnings.
        /// </summary>
        private void UpdateDiagnosisMessageTopDataGrid(int warningCounter, DiagnosisKind diagnoses)
        {
            if (warningCounter > 0)
            {
                UpdateDiagnosisMessageTopDataGridWithWarningCounter(warningCounter, diagnoses);
            }
            else
            {
                UpdateDiagnosisMessageTopDataGridWithNoWarningCounter(diagnoses);
            }
        }
        /// <summary>
        /// Maps the current category to a resource key for the no-alert text. For Pac, only the
        /// exact kinds Pac or Map select a text.
        /// </summary>
        private void UpdateDiagnosisMessageTopDataGridWithNoWarningCounter(DiagnosisKind diagnoses)
        {
            string noAlerteText = string.Empty;
            if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Pac)
            {
                // Exact equality again: a combined Pac kind gets no text for this category.
                if (diagnoses == DiagnosisKind.Pac)
                {
                    noAlerteText = "Core.Parcels.Plot.InputPlotForm.DiagPAC";
                }
                else if (diagnoses == DiagnosisKind.Map)
                {
                    noAlerteText = "Core.Parcels.Plot.InputPlotForm.DiagPACMap";
                }
            }
            else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Ferti)
            {
                noAlerteText = "Core.Parcels.Plot.InputPlotForm.DiagFerti";
            }
            else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Phyto)
            {
                noAlerteText = "Core.Parcels.Plot.InputPlotForm.DiagPhyto";
            }
            else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.OADPhyto)
            {
                noAlerteText = "Core.Parcels.Plot.InputPlotForm.DiagOADPhyto";
            }
            else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.PhytoSpecification)
            {
                noAlerteText = "Core.Parcels.Plot.InputPlotForm.DiagSpecification";
            }

            // Only a key that was found is looked up in the resources; otherwise the empty string
            // is passed to the summary unchanged.
            if (!string.IsNullOrEmpty(noAlerteText))
            {
                noAlerteText = Lanlavik.ApplicationResources.Instance.GetString(noAlerteText);
            }

            // Shows the no-alert state even when no text was chosen for the category.
            this.DiagSummary.ShowNoAlert(noAlerteText);
        }
        /// <summary>
        /// Same key selection as the no-alert version but with alert keys, and it shows the
        /// formatted plot count beside the text.
        /// </summary>
        private void UpdateDiagnosisMessageTopDataGridWithWarningCounter(int warningCounter, DiagnosisKind diagnoses)
        {
            // The count text is built by PlotRule from the category and the net warning count.
            string plotWarningCountText = PlotRule.GetDiagnosisWarningPlotsCount(CurrentDiagnosisCategory, warningCounter);
            string alerteText = string.Empty;
            if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Pac)
            {
                if (diagnoses == DiagnosisKind.Pac)
                {
                    alerteText = "Core.Parcels.Plot.InputPlotForm.PACAlert";
                }
                else if (diagnoses == DiagnosisKind.Map)
                {
                    alerteText = "Core.Parcels.Plot.InputPlotForm.PACMapAlert";
                }
            }
            else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Ferti)
            {
                alerteText = "Core.Parcels.Plot.InputPlotForm.FertiAlert";
            }
            else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Phyto)
            {
                alerteText = "Core.Parcels.Plot.InputPlotForm.PhytoAlert";
            }
            else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.OADPhyto)
            {
                alerteText = "Core.Parcels.Plot.InputPlotForm.OADPhytoAlert";
            }
            else if (CurrentDiagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.PhytoSpecification)
            {
                alerteText = "Core.Parcels.Plot.InputPlotForm.SpecificationAlert";
            }
            if (!string.IsNullOrEmpty(alerteText))
            {
                alerteText = Lanlavik.ApplicationResources.Instance.GetString(alerteText);
            }

            this.DiagSummary.ShowAlert(alerteText, plotWarningCountText);
        }

        /// <summary>
        /// Generates the BusinessResult for the specification diagnosis.
        /// </summary>
        /// <param name="view">The PlotView element for which the diagnosis is generated.</param>
        /// <param name="entityRef">The entityRef element containing the violations returned by the diagnosis service.</param>
        /// <param name="businessResult">The business result containing the diagnosis violations.</param>
        /// <returns></returns>
        private static BusinessResult GenerateOADPhytoDiagnosisBR(PlotView view, Lanlavik.Data.Internal.EntityRef entityRef, BusinessResult businessResult)
        {
            // A null accumulator is replaced, so callers may pass null; otherwise the given
            // instance is filled in and returned.
            if (businessResult == null)
                businessResult = new BusinessResult();

            // Walks two levels: the entity's properties, then their child entities, then those
            // children's properties, whose violations are the ones copied.
            foreach (var childRef in entityRef.PropertiesRef)
            {
                if (childRef.EntityChildRef != null)
                {
                    foreach (var child in childRef.EntityChildRef)
                    {
                        if (child.PropertiesRef != null)
                        {
                            foreach (var child2 in child.PropertiesRef)
                            {
                                if (child2.Violations != null)
                                {
                                    foreach (var anomaly in child2.Violations)
                                    {
                                        // The child key is the view's own sub-entity matching the
                                        // property name; properties other than PlotCrop,
                                        // PlotDescription and PlotMileos are skipped.
                                        switch (childRef.PropertyName)
                                        {
                                            case "PlotCrop":
                                                // The violation is placed under the same property
                                                // path on the view's entity, so the grid binds it to
                                                // the matching cell of this plot.
                                                businessResult.EntitiesRef[view.Entity].PropertiesRef[childRef.PropertyName].EntityChildRef[view.Entity.PlotCrop].PropertiesRef[child2.PropertyName].Violations.Add(anomaly);
                                                break;
                                            case "PlotDescription":
                                                businessResult.EntitiesRef[view.Entity].PropertiesRef[childRef.PropertyName].EntityChildRef[view.Entity.PlotDescription].PropertiesRef[child2.PropertyName].Violations.Add(anomaly);
                                                break;
                                            case "PlotMileos":
                                                businessResult.EntitiesRef[view.Entity].PropertiesRef[childRef.PropertyName].EntityChildRef[view.Entity.PlotMileos].PropertiesRef[child2.PropertyName].Violations.Add(anomaly);
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Ajout anomalie sur les actions en cascade
            businessResult.Merge(GenerateActionDiagnosisBR(view, entityRef));
            // Action violations were merged with category None, so in this path actions always get
            // the Information level and the plot diagnosis is not collapsed.
            return businessResult;
        }

        /// <summary>
        /// Gathers the plot's remaining Mileos messages into the view's MileosMessage and raises a
        /// single warning on that property when any remain.
        /// </summary>
        private static BusinessResult GenerateOADMileosDiagnosisBR(PlotView view, Lanlavik.Data.Internal.EntityRef entityRef, BusinessResult businessResult)
        {
            if (businessResult == null)
                businessResult = new BusinessResult();

            // Excludes the OADPhyto plot and farm data kinds and SendAndReceiveError, so only
            // messages specific to Mileos are kept.
            IEnumerable<BusinessViolation> lMileosOADPhyto = entityRef.Violations.Where(v => v.ErrorKind != BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataError
                                                                                    && v.ErrorKind != BusinessErrorKindsPV.OADPhytoDiagnosis.FarmDataError
                                                                                    && v.ErrorKind != BusinessErrorKindsPV.OADPhytoDiagnosis.PlotDataWarning
                                                                                    && v.ErrorKind != MileosAPI.SendAndReceiveError);


            // Example: two remaining violations with messages "A" and "B" give "A\nB"; no
            // remaining violations give an empty string.
            string lMessageMileosOADPhyto = String.Join("\n", lMileosOADPhyto.Select(v => v.Message));

            // Always assigned, so an empty result clears a message left over from an earlier
            // diagnosis.
            view.PlotMileos.MileosMessage = lMessageMileosOADPhyto;

            // The warning uses SendAndReceiveError as its kind and a fixed resource message,
            // regardless of how many messages were joined.
            if (!String.IsNullOrEmpty(lMessageMileosOADPhyto))
                businessResult.AddWarning(() => view.PlotMileos.MileosMessage, MileosAPI.SendAndReceiveError, "Core.Mileos.Message.SendDataError");

            return businessResult;
        }
        /// <summary>
        /// Generates the BusinessResult for the ation diagnosis.
        /// </summary>
        /// <param name="view">The PlotView element for which the diagnosis is generated.</param>
        /// <param name="entityRef">The entityRef element containing the violations returned by the diagnosis service.</param>
        /// <returns></returns>
        private static BusinessResult GenerateActionDiagnosisBR(PlotView view, Lanlavik.Data.Internal.EntityRef entityRef)
        {
            // Shortcut with category None: every action gets Information, SetPlotViewDiagnosis
            // changes nothing and the exclusion flag is discarded.
            return GenerateActionDiagnosisBR(view, entityRef, Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.None, false, out _);
        }

        /// <summary>
        /// Generates the BusinessResult for the ation diagnosis.
        /// </summary>
        /// <param name="view">The PlotView element for which the diagnosis is generated.</param>
        /// <param name="entityRef">The entityRef element containing the violations returned by the diagnosis service.</param>
        /// <param name="diagnosisCategory"></param>
        /// <param name="isFromLoadActionData"></param>
        /// <param name="excludedPlot"></param>
        /// <returns></returns>
        private static BusinessResult GenerateActionDiagnosisBR(PlotView view,
                                                                Lanlavik.Data.Internal.EntityRef entityRef,
                                                                Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory diagnosisCategory,
                                                                bool isFromLoadActionData,
                                                                out bool excludedPlot)
        {
            // Builds a new result per call; the caller merges it into its accumulator.
            BusinessResult businessResult = new BusinessResult();

            Dictionary<Guid, DiagnosisInfoLevel> dicDiagInfoLevel = new Dictionary<Guid, DiagnosisInfoLevel>();
            excludedPlot = false;

            // With no actions on the view or no properties on the entity, an empty result is
            // returned and excludedPlot stays false.
            if (view.Actions is null || entityRef.PropertiesRef is null)
                return businessResult;

            foreach (var childRef in entityRef.PropertiesRef)
            {
                // Le child peux etre null dans le cas où les diagnostics arrivent avant l'ouverture de l'écran
                if (childRef.EntityChildRef != null)
                {
                    foreach (var child in childRef.EntityChildRef)
                    {
                        if (child.Violations != null)
                        {
                            foreach (var anomaly in child.Violations)
                            {
                                // Unlike the OADPhyto walk, violations are read directly on the
                                // child entities, and each one names its action through an "Id"
                                // key on EntityRefKey.
                                Guid actionId = (Guid)anomaly.EntityRefKey["Id"];
                                ActionView actionView = view.Actions.FirstOrDefault(
                                            item => item.Id.Equals(actionId));

                                DiagnosisInfoLevel dil;
                                // Violations for actions missing from the view are skipped and do
                                // not enter the level dictionary. An action gets Exclusion only
                                // when exclusion is allowed in settings, the category is Phyto and
                                // the action is marked IsDiagPhytoExcluded; in every other case it
                                // gets Information.
                                if (actionView != null)
                                {
                                    //si diagnostic phyto je check que l'exclusion est autorisée
                                    if (Lanlavik.PV.Core.Settings.SettingsManager.GetSettings<Lanlavik.PV.Common.Settings.DiagnosisSettings>().DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed)
                                        if (diagnosisCategory == Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Phyto)
                                            if (actionView.ActionDescription.IsDiagPhytoExcluded == true)
                                                dil = DiagnosisInfoLevel.Exclusion;
                                            else
                                                dil = DiagnosisInfoLevel.Information;
                                        else
                                            dil = DiagnosisInfoLevel.Information;
                                    else
                                        dil = DiagnosisInfoLevel.Information;

                                    // Level stored on the action view for the action column.
                                    actionView.HasWarning = dil;

                                    // The tooltip gathers distinct messages on separate lines; the
                                    // Contains test is a substring match, so a message already
                                    // found inside a longer one is not appended again.
                                    if (!string.IsNullOrEmpty(actionView.DiagnosisToolTip))
                                    {
                                        if (!actionView.DiagnosisToolTip.Contains(anomaly.Message))
                                        {
                                            actionView.DiagnosisToolTip += '\n' + anomaly.Message;
                                        }
                                    }
                                    else
                                    {
                                        actionView.DiagnosisToolTip = anomaly.Message;
                                    }

                                    // The action's position is captured so the warning expression
                                    // points at that row's DiagnosisEmpty property in the grid.
                                    int index = view.Actions.IndexOf(actionView);
                                    // Duplique une erreur du résultat par action vers la businessResult de la parcelle
                                    businessResult.AddWarning(definitionID: anomaly.ErrorKind,
                                        message: anomaly.Message,
                                        //pour information, dans gvw.Entity.Actions[index], "Actions" doit avoir le même nom que dans PlotView
                                        expression: () => view.Actions[index].DiagnosisEmpty);

                                    //on ajoute ou met a jour la dictionnaire de warnings 
                                    if (dicDiagInfoLevel.ContainsKey(actionId))
                                    {
                                        // Several violations on one action keep one entry; since
                                        // the level depends only on the action and settings, the
                                        // value written is the same each time.
                                        dicDiagInfoLevel[actionId] = actionView.HasWarning;
                                    }
                                    else
                                    {
                                        dicDiagInfoLevel.Add(actionId, actionView.HasWarning);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Turns the per-action levels into the plot's overall diagnosis and exclusion flag.
            SetPlotViewDiagnosis(view, diagnosisCategory, isFromLoadActionData, ref excludedPlot, dicDiagInfoLevel);

            return businessResult;
        }

        /// <summary>
        /// Collapses the plot's diagnosis to one item for a Phyto diagnosis that is not an
        /// action-data reload; any other category or a reload leaves the view untouched.
        /// </summary>
        private static void SetPlotViewDiagnosis(PlotView view, DiagnosisCategory diagnosisCategory, bool isFromLoadActionData, ref bool excludedPlot, Dictionary<Guid, DiagnosisInfoLevel> dicDiagInfoLevel)
        {
            if (diagnosisCategory.Equals(Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Phyto))
                if (!isFromLoadActionData)
                {
                    DiagnosisInfoLevel dil = Lanlavik.PV.Engine.Diagnosis.DiagnosisInfoLevel.Information;

                    // Counts actions whose level is Exclusion among those that had violations.
                    int countPhytoExclusion = dicDiagInfoLevel.Values.Count(l => l.Equals(DiagnosisInfoLevel.Exclusion));

                    //si la parcelle a :
                    // - toutes les interventions d'exclusion 
                    // - au moins une intervention
                    //on affiche le diag en exclusion
                    if (dicDiagInfoLevel.Count.Equals(countPhytoExclusion) && dicDiagInfoLevel.Count > 0)
                    {
                        // The plot is excluded only when every action with violations is excluded
                        // and there is at least one: 3 of 3 excluded gives Exclusion, 2 of 3 gives
                        // Information, and an empty dictionary gives Information.
                        dil = Lanlavik.PV.Engine.Diagnosis.DiagnosisInfoLevel.Exclusion;
                        excludedPlot = true;
                    }
                    // Needs view.Diagnosis to hold at least one item, since First() throws on an
                    // empty list. It keeps the code and label of the most severe item, as sorted
                    // by MakeDiagnosis, and replaces all items with that single one at the chosen
                    // level.
                    view.Diagnosis = new Diagnosis(new List<DiagnosisItem>()
                         {
                             new DiagnosisItem(dil,
                                                    view.Diagnosis.Items.First().ErrorCode,
                                                    view.Diagnosis.Items.First().Label)
                         }

                    );
                }
        }

        /// <summary>
        /// Command handler that runs the shared diagnosis routine for the Ferti category, with the
        /// Ferti kinds, the view's current tab index, a resource key for the availability text and
        /// true as the last flag.
        /// </summary>
        private static void FertiDiagnosisCommandProperty_Execute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            DiagnosisExecute(sender, e, Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Ferti, InputPlotModule.FertiDiagnosisKind, e.EntityView.CurrentTabControlIndex, "Core.Parcels.Plot.InputPlotForm.DiagnosisFertiOnlyAvailableText", true);
        }

        /// <summary>
        /// Command Diagnostiquer les entrants dans la grille
        /// </summary>
        public ViewCommand FertiDiagnosisCommand
        {
            get
            {
                // The command instance is held in the module's property store under
                // FertiDiagnosisCommandProperty rather than in a field.
                return base.GetValue<ViewCommand>(FertiDiagnosisCommandProperty);
            }
        }
        public bool IsLauchingFromPlotDiagnosticTest { get; set; }
    }
}

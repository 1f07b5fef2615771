/*
 * Runs a fertilizing diagnosis over the parcel grid and shows its outcome in the grid, the summary
 * banner and, in map mode, the map labels. RunDiagnosis picks the FertiPlotViews to check and
 * resets their Diagnosis. It merges the specification and fertilizing rule results into one
 * BusinessResult and, when asked, hands it to DisplayDiagnosisBusinessResult. That method sends
 * error results to the generic error check. For warnings it builds each plot's Diagnosis and
 * rebuilds a second BusinessResult whose violations are keyed to the view's own objects, setting
 * warning flags and tooltips on action and previous-input-fertilizer views along the way. All
 * steps read and write the module's shared state: CurrentItems, the column right properties and
 * the summary texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Data;
using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.Rights;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Engine.Diagnosis;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module de saisies des parcelles pour les fertilisation.
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Diagnosis methods

        /// <summary>
        /// Shows a diagnosis result. A null result does nothing. A result with any error-level
        /// violation goes only to CheckBusinessResult, and the column rights, plot diagnoses,
        /// summary message and map labels are then left as they were.
        /// </summary>
        private void DisplayDiagnosisBusinessResult(BusinessResult diagnosisBusinessResult, DiagnosisLaunchSource diagnosisLaunchSource, DiagnosisKind diagnosisKind = DiagnosisKind.Empty)
        {
            if (diagnosisBusinessResult == null)
                return;
            if (diagnosisBusinessResult.HasViolations(BusinessViolationLevel.Error))
            {
                CheckBusinessResult(diagnosisBusinessResult);
                return;
            }

            // Manage right columns
            SetHeaderNameDiagnosisColumn(diagnosisKind);
            // The main and previous-plot diagnosis columns are always editable here. The
            // specification column only shows in the QuickActionAccountingPanel category, and that
            // category hides the action column in return.
            DisplayDiagnosisColumn = RightType.Editable;
            DisplayPreviousFertiPlotDiagnosisColumn = RightType.Editable;
            DisplaySpecificationDiagnosisColumn = RightType.None;
            if (CurrentDiagnosisCategory == DiagnosisCategory.QuickActionAccountingPanel)
            {
                DisplaySpecificationDiagnosisColumn = RightType.Visible;
                DisplayActionDiagnosisColumn = RightType.None;
            }
            else
            {
                DisplayActionDiagnosisColumn = RightType.Editable;
            }

            // Counts only entity refs that match a plot in CurrentItems, and only inside the
            // warning branch. A result with no warnings therefore reaches
            // DisplayDiagnosisMainMessage with 0 and shows the no-alert banner.
            int warningFertiPlotCounter = 0;
            HashSet<Guid> setFertiPlotIds = new HashSet<Guid>(); // Enables to not take into account the FertiPlots nested in reference FertiPlots
            if (diagnosisBusinessResult.HasViolations(BusinessViolationLevel.Warning))
            {
                BusinessResult businessResultBisDiagnosis = new BusinessResult();
                foreach (EntityRef fertiPlotEntityRef in diagnosisBusinessResult.EntitiesRef)
                {
                    // The entity key "Id" is unboxed straight to Guid, so a ref whose key is
                    // missing or is not a Guid makes this line throw.
                    Guid fertiPlotId = (Guid)fertiPlotEntityRef.IdEntity["Id"];
                    // A ref with no matching view in the grid is skipped, so it adds nothing to
                    // the counter or to the rebuilt result.
                    FertiPlotView fertiPlotView = CurrentItems.FirstOrDefault(item => item.Id == fertiPlotId);
                    if (fertiPlotView == null)
                        continue;

                    setFertiPlotIds.Add(fertiPlotId);
                    // Violations are sorted by ErrorKind, then duplicates by
                    // BusinessViolationComparer are dropped. Distinct keeps the first of each
                    // group in sorted order, so the plot's diagnosis items come out grouped by
                    // error kind.
                    fertiPlotView.Diagnosis = MakeDiagnosis(fertiPlotEntityRef.Violations.OrderBy(violation => violation.ErrorKind).Distinct(new BusinessViolationComparer()));
                    // The entity-level violations are emptied once they are part of the plot's
                    // Diagnosis, so GenerateSpecificationDiagnosisBR gets this ref without them.
                    fertiPlotEntityRef.Violations.Clear();
                    warningFertiPlotCounter++;

                    businessResultBisDiagnosis.Merge(CreateDiagnosisGlobalBR(fertiPlotEntityRef.PropertiesRef, fertiPlotView));
                    // The accumulated result is replaced by this call's return value, so whatever
                    // it returns carries the merged content into the next plots.
                    businessResultBisDiagnosis = GenerateSpecificationDiagnosisBR(diagnosisKind, fertiPlotView, fertiPlotEntityRef, businessResultBisDiagnosis);
                    // Clears again anything left on the ref's own violations after the
                    // specification step, before the next ref is handled.
                    fertiPlotEntityRef.Violations.Clear();
                }

                // Pour ameliorer la perf
                InitBRByFertiPlot(businessResultBisDiagnosis);

                if (SortByDiagnosisColumn)
                    AddSort();

                // On met à jour le diag du fertiplot courant s'il y en a un défini
                if (CurrentItems?.CurrentItem != null)
                {
                    // Only for a launch from the diagnosis command: when the current plot has no
                    // diagnosis items, the selection jumps to the first item. The following check
                    // then runs on that new current item.
                    if (diagnosisLaunchSource == DiagnosisLaunchSource.ByDiagCommand)
                    {
                        if (CurrentItems.CurrentItem.Diagnosis == null || !CurrentItems.CurrentItem.Diagnosis.Items.Any())
                            CurrentItems.MoveCurrentToFirst();
                    }
                    CurrentItemCheckDiagnosisBR(CurrentItems.CurrentItem, false);
                }
            }

            // Display diag message
            DisplayDiagnosisMainMessage(warningFertiPlotCounter, diagnosisKind);

            // Plots that RunDiagnosis excluded through the OAD filter have a null Diagnosis, so
            // their map labels are not touched here.
            var fertiPlots = CurrentItems.Where(item => item.Diagnosis != null).ToList();
            if (IsMapMode)
            {
                UpdateDiagMapLabels(fertiPlots);
            }
        }

        /// <summary>
        /// Set header Diagnosis column
        /// </summary>
        /// <param name="diagnosisKind">The diagnosis kind.</param>
        internal void SetHeaderNameDiagnosisColumn(DiagnosisKind diagnosisKind)
        {
            // For example, SpecificationByFertiplot gives the key
            // "Core.Fertilizing.InputFertiForm.SpecificationDiagnosisColumn", and every other kind
            // gives "Core.Fertilizing.InputFertiForm.FarmstarDiagnosisColumn".
            var suffixeResourceKey = "FarmstarDiagnosisColumn"; //default value
            if (diagnosisKind == DiagnosisKind.SpecificationByFertiplot)
                suffixeResourceKey = "SpecificationDiagnosisColumn";
            HeaderDiagnosisColumn = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm." + suffixeResourceKey);
        }
        /// <summary>
        /// Does nothing when any map dependency or the list is null. Null views and views with an
        /// empty MapObjectId are skipped, and each remaining map object gets its plot's Diagnosis
        /// as its label.
        /// </summary>
        private void UpdateDiagMapLabels(IEnumerable<FertiPlotView> fertiPlots)
        {
            if (MapEngine == null || PVMapEngine == null || MapCategorySheetView == null || fertiPlots == null) return;
            PVMapEngine.UpdateDiagnosisLabels(MapCategorySheetView.SheetId, fertiPlots
                .Where(item => item != null && item.MapObjectId != Guid.Empty)
                .Select(item => new KeyValuePair<Guid, Diagnosis>(item.MapObjectId, item.Diagnosis)));
        }
        /// <summary>
        /// Uses the same filtering as UpdateDiagMapLabels but sends a null diagnosis for each map
        /// object, which clears the labels of the given plots.
        /// </summary>
        private void HideDiagMapLabels(IEnumerable<FertiPlotView> plots)
        {
            if (MapEngine == null || PVMapEngine == null || MapCategorySheetView == null || plots == null)
                return;
            PVMapEngine.UpdateDiagnosisLabels(MapCategorySheetView.SheetId, plots
                .Where(item => item != null && item.MapObjectId != Guid.Empty)
                .Select(item => new KeyValuePair<Guid, Diagnosis>(item.MapObjectId, null)));
        }

        /// <summary>
        /// Walks property refs, then their child entity refs, then the child's property refs. For
        /// each child property that has violations, the three builders are tried and each checks
        /// for itself whether the property names apply. The action builder runs once per child
        /// entity whether or not it has properties.
        /// </summary>
        private static BusinessResult CreateDiagnosisGlobalBR(PropertyRefCollection fertiPlotPropertiesRef, FertiPlotView fertiPlotView)
        {
            BusinessResult diagnosisGlobalBR = new BusinessResult();
            foreach (PropertyRef fertiPlotProperty in fertiPlotPropertiesRef)
            {
                // The ceiling warning is set as soon as a "PlotSpecifications" property ref
                // exists, even if it has no children. Nothing in this method sets it back to
                // false.
                if (fertiPlotProperty.PropertyName == "PlotSpecifications")
                    fertiPlotView.HasFertiCeilingWarning = true;

                if (fertiPlotProperty.EntityChildRef == null)
                    continue;
                foreach (EntityRef fertiPlotPropertyChild in fertiPlotProperty.EntityChildRef)
                {
                    if (fertiPlotPropertyChild.PropertiesRef != null)
                    {
                        foreach (PropertyRef fertiPlotPropertyChildProperty in fertiPlotPropertyChild.PropertiesRef)
                        {
                            if (fertiPlotPropertyChildProperty.Violations != null)
                            {
                                diagnosisGlobalBR.Merge(CreateDiagnosisSimplePropertiesBr(fertiPlotView, fertiPlotPropertyChildProperty, fertiPlotProperty));
                                diagnosisGlobalBR.Merge(CreateDiagnosisResiduAnalysisDatasBr(fertiPlotView, fertiPlotPropertyChildProperty, fertiPlotProperty.PropertyName));
                                // This builder ignores the child property it could be given and
                                // walks every property of the child entity itself. It is still
                                // called once for each child property that has violations.
                                diagnosisGlobalBR.Merge(CreateDiagnosisPreviousInputFertilizersBr(fertiPlotView, fertiPlotProperty, fertiPlotPropertyChild));
                            }
                        }
                    }
                    diagnosisGlobalBR.Merge(CreateDiagnosisActionsBr(fertiPlotView, fertiPlotPropertyChild));
                }
            }
            return diagnosisGlobalBR;

        }

        /// <summary>
        /// Re-keys each violation from the server's refs onto the same property path under
        /// fertiPlotView.Entity and its matching description object. The result then points at the
        /// view's own objects instead of the incoming refs.
        /// </summary>
        private static BusinessResult CreateDiagnosisSimplePropertiesBr(FertiPlotView fertiPlotView, PropertyRef fertiPlotPropertyChildProperty, PropertyRef fertiPlotProperty)
        {
            BusinessResult result = new BusinessResult();
            foreach (BusinessViolation customViolation in fertiPlotPropertyChildProperty.Violations)
            {
                // The parent property name picks the description object. Violations under any
                // other parent name are not copied into the result.
                switch (fertiPlotProperty.PropertyName)
                {
                    case "FertiPlotDescription":
                        result.EntitiesRef[fertiPlotView.Entity].PropertiesRef[fertiPlotProperty.PropertyName].EntityChildRef[fertiPlotView.Entity.FertiPlotDescription].PropertiesRef[fertiPlotPropertyChildProperty.PropertyName].Violations.Add(customViolation);
                        break;
                    case "OADDescription":
                        result.EntitiesRef[fertiPlotView.Entity].PropertiesRef[fertiPlotProperty.PropertyName].EntityChildRef[fertiPlotView.Entity.OADDescription].PropertiesRef[fertiPlotPropertyChildProperty.PropertyName].Violations.Add(customViolation);
                        break;
                    case "PreviousInputDescription":
                        result.EntitiesRef[fertiPlotView.Entity].PropertiesRef[fertiPlotProperty.PropertyName].EntityChildRef[fertiPlotView.Entity.PreviousInputDescription].PropertiesRef[fertiPlotPropertyChildProperty.PropertyName].Violations.Add(customViolation);
                        break;
                }

            }
            return result;
        }

        /// <summary>
        /// Handles one level deeper than the simple properties, and only for a child property named
        /// "ResiduAnalysisDatas" that has child entities. It indexes element 0 of
        /// FertiPlotDescription.ResiduAnalysisDatas, so such a violation needs that list to be
        /// non-empty.
        /// </summary>
        private static BusinessResult CreateDiagnosisResiduAnalysisDatasBr(FertiPlotView fertiPlotView, PropertyRef fertiPlotPropertyChildProperty, string propertyName)
        {
            BusinessResult result = new BusinessResult();
            if (fertiPlotPropertyChildProperty.EntityChildRef == null || fertiPlotPropertyChildProperty.PropertyName != "ResiduAnalysisDatas")
                return result;
            foreach (EntityRef fertiPlotPropertyChildPropertyChild in fertiPlotPropertyChildProperty.EntityChildRef)
            {
                if (fertiPlotPropertyChildPropertyChild.PropertiesRef == null)
                    continue;
                foreach (PropertyRef fertiPlotPropertyChildPropertyChildProperty in fertiPlotPropertyChildPropertyChild.PropertiesRef)
                {
                    if (fertiPlotPropertyChildPropertyChildProperty.Violations == null)
                        continue;
                    foreach (BusinessViolation customViolation in fertiPlotPropertyChildPropertyChildProperty.Violations)
                    {

                        // Le 5 et 6em niveau concernent forcément le lien pour le moment. Il y aura toujours un seul ResiduAnalysisDatas
                        result.EntitiesRef[fertiPlotView.Entity].PropertiesRef[propertyName].EntityChildRef[fertiPlotView.Entity.FertiPlotDescription].
                                PropertiesRef[fertiPlotPropertyChildProperty.PropertyName].
                                EntityChildRef[fertiPlotView.Entity.FertiPlotDescription.ResiduAnalysisDatas[0]].PropertiesRef[fertiPlotPropertyChildPropertyChildProperty.PropertyName].Violations.Add(customViolation);
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Each violation's key "Id" names an action view. Violations whose action is not in
        /// fertiPlotView.Actions are skipped, and so is everything when the plot has no action list
        /// or the child has no violations.
        /// </summary>
        private static BusinessResult CreateDiagnosisActionsBr(FertiPlotView fertiPlotView, EntityRef fertiPlotPropertyChild)
        {
            BusinessResult result = new BusinessResult();
            if (fertiPlotView.Actions == null || fertiPlotPropertyChild.Violations == null)
                return result;

            foreach (BusinessViolation customViolation in fertiPlotPropertyChild.Violations)
            {
                Guid actionId = (Guid)customViolation.EntityRefKey["Id"];
                ActionView actionView = fertiPlotView.Actions.FirstOrDefault(item => item.Id == actionId);
                if (actionView == null)
                    continue;

                actionView.HasWarning = DiagnosisInfoLevel.Warning;
                // Messages pile up in the tooltip, one per line, without repeats. For example, a
                // tooltip "A" plus a violation "B" gives "A\nB", and a second "B" leaves it
                // unchanged. Contains is a substring test, so a message that already appears
                // inside a longer one is not added.
                if (!String.IsNullOrEmpty(actionView.DiagnosisToolTip))
                {
                    if (!actionView.DiagnosisToolTip.Contains(customViolation.Message))
                    {
                        actionView.DiagnosisToolTip += "\n" + customViolation.Message;
                    }
                }
                else
                {
                    actionView.DiagnosisToolTip = customViolation.Message;
                }
                // The position is taken before the lambda, so the warning is attached to the
                // DiagnosisEmpty property of the action at that fixed index in Actions.
                var index = fertiPlotView.Actions.IndexOf(actionView);
                result.AddWarning(() => fertiPlotView.Actions[index].DiagnosisEmpty, customViolation.ErrorKind, customViolation.Message);
            }
            return result;
        }

        private static BusinessResult CreateDiagnosisPreviousInputFertilizersBr(FertiPlotView fertiPlotView, PropertyRef fertiPlotProperty, EntityRef fertiPlotPropertyChild)
        {
            BusinessResult result = new BusinessResult();
            // Reads PreviousInputDescription.PreviousInputFertilizers without a null check, so the
            // plot view must have a previous input description. The method returns an empty result
            // unless that list has items and the parent property is "PreviousInputDescription"
            // with child refs.
            if (!fertiPlotView.PreviousInputDescription.PreviousInputFertilizers.Any() || fertiPlotProperty.EntityChildRef == null || fertiPlotProperty.PropertyName != "PreviousInputDescription")
                return result;
            foreach (PropertyRef fertiPlotPropertyChildProperty in fertiPlotPropertyChild.PropertiesRef)
            {
                if (fertiPlotPropertyChildProperty.EntityChildRef == null)
                    continue;
                foreach (EntityRef fertiPlotPropertyChildPropertyChild in fertiPlotPropertyChildProperty.EntityChildRef)
                {
                    if (fertiPlotPropertyChildPropertyChild.Violations == null)
                        continue;
                    foreach (BusinessViolation customViolation in fertiPlotPropertyChildPropertyChild.Violations)
                    {
                        // Matching works on the "PreviousInputFertilizerId" key, not "Id" as for
                        // actions. Unmatched fertilizers are skipped.
                        Guid previousInputFertilizerId = (Guid)customViolation.EntityRefKey["PreviousInputFertilizerId"];
                        PreviousInputFertilizerView previousInputFertilizerView = fertiPlotView.PreviousInputDescription.PreviousInputFertilizers.FirstOrDefault(item => item.PreviousInputFertilizerId == previousInputFertilizerId);
                        if (previousInputFertilizerView == null)
                            continue;

                        // Unlike actions, where a warning level is stored, the fertilizer view
                        // takes a plain boolean flag. Its tooltip is merged the same way.
                        previousInputFertilizerView.HasWarning = true;
                        if (!String.IsNullOrEmpty(previousInputFertilizerView.DiagnosisToolTip))
                        {
                            if (!previousInputFertilizerView.DiagnosisToolTip.Contains(customViolation.Message))
                            {
                                previousInputFertilizerView.DiagnosisToolTip += "\n" + customViolation.Message;
                            }
                        }
                        else
                        {
                            previousInputFertilizerView.DiagnosisToolTip = customViolation.Message;
                        }
                        var index = fertiPlotView.PreviousInputDescription.PreviousInputFertilizers.IndexOf(previousInputFertilizerView);
                        result.AddWarning(() => fertiPlotView.PreviousInputDescription.PreviousInputFertilizers[index].DiagnosisEmpty, customViolation.ErrorKind, customViolation.Message);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Displays the diagnosis main message.
        /// </summary>
        /// <param name="warningCounter">The warning counter.</param>
        /// <param name="diagnosisKind"></param>
        private void DisplayDiagnosisMainMessage(int warningCounter, DiagnosisKind diagnosisKind = DiagnosisKind.Empty)
        {
            // The banner title is the specification text for SpecificationByFertiplot. Otherwise
            // it is the Farmstar alert text when the current OAD kind is From_OAD, and the generic
            // fertilizing alert text in all other cases.
            if (diagnosisKind.Equals(DiagnosisKind.SpecificationByFertiplot))
            {
                DiagnosisCategoryType = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.DiagSpecification");
            }
            else
            {
                DiagnosisCategoryType = CurrentOADValidateFertilizingKind == OADValidateFertilizingKind.From_OAD ? ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.FarmstarAlert") : ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.FertiAlert");
            }

            // For example, 0 shows the no-alert banner, 1 the singular message, and 3 the plural
            // message formatted with 3. For a specification diagnosis an extra end sentence is
            // appended to either message.
            if (warningCounter > 0)
            {
                if (warningCounter == 1)
                    DiagnosisWarningFertiPlotsCount = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.OneFertiPlotContainsAlerts");
                else
                    DiagnosisWarningFertiPlotsCount = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.NFertiPlotsContainAlerts", warningCounter);
                if (diagnosisKind.Equals(DiagnosisKind.SpecificationByFertiplot))
                {
                    DiagnosisWarningFertiPlotsCount += ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.DiagSpecificationEndMessage");
                }
                DiagSummary.ShowAlert(DiagnosisCategoryType, DiagnosisWarningFertiPlotsCount);
            }
            else
                DiagSummary.ShowNoAlert(DiagnosisCategoryType);
        }

        /// <summary>
        /// Lancement du diagnostic
        /// </summary>
        /// <param name="diagnosisKind">Kind of diagnosis</param>
        /// <param name="isVisual">Pour voir le résultat dans la grille</param>
        /// <param name="diagnosisLaunchSource">Source du lancement du diagnostic</param>
        /// <returns>Objet BusinessResult renvoyé par le WS si visualisation</returns>
        private BusinessResult RunDiagnosis(DiagnosisKind diagnosisKind, bool isVisual, DiagnosisLaunchSource diagnosisLaunchSource)
        {
            BusinessResult diagnosisBR = new BusinessResult();
            // With no grid items an empty result comes back at once, before the wait cursor is
            // started.
            if (CurrentItems == null) return diagnosisBR;
            // The wait cursor starts before the try so the finally block always pairs it with
            // StopWait, even when a step below throws.
            Hourglass.StartWait();
            try
            {
                ClearDiagnosisColumn();
                IEnumerable<FertiPlotView> lFertiPlotView_toDiag;
                // Si on est sur un diag par ferti et que plus d'une fertiplot est selectionnée on ne diag que ces dernieres sinon toutes les ferti
                lFertiPlotView_toDiag = diagnosisKind.Equals(DiagnosisKind.SpecificationByFertiplot) ? ((CurrentItems.SelectedItems.Count > 1 ? CurrentItems.SelectedItems : CurrentItems.AsEnumerable()) as IEnumerable<FertiPlotView>) : CurrentItems;

                // The map filter is a lazy Where, so it is evaluated again each time the sequence
                // is enumerated below.
                if (IsMapMode)
                    lFertiPlotView_toDiag = lFertiPlotView_toDiag.Where(item => !GuidHelper.IsNullOrEmpty(item.MapObjectId));

                List<Guid> oadIdFertiPlots_List = new List<Guid>();
                foreach (FertiPlotView lFertiPlotView in lFertiPlotView_toDiag)
                {
                    // si un diag OAD spécifique est demandé 
                    if ((lFertiPlotView.OADDescription != null && (lFertiPlotView.OADDescription.OADFertilizingId.HasValue && lFertiPlotView.OADDescription.OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(CurrentOADValidateFertilizingKind)))) || CurrentOADValidateFertilizingKind == OADValidateFertilizingKind.Empty)
                    {
                        // The list holds FertiPlotDescription.PlotId values, not the view Ids used
                        // when results are matched back to grid rows.
                        oadIdFertiPlots_List.Add(lFertiPlotView.FertiPlotDescription.PlotId);

                        // puis on initialise le diagnostic
                        lFertiPlotView.Diagnosis = new Diagnosis(Enumerable.Empty<DiagnosisItem>());
                    }
                    else
                    {
                        lFertiPlotView.Diagnosis = null;
                    }
                }

                // The specification rules get every chosen plot, while the fertilizing rules also
                // get the OAD-filtered plot id list. Both results are merged into the single value
                // returned.
                diagnosisBR.Merge(RunSpecificationDiagnosis(diagnosisKind, lFertiPlotView_toDiag.ToList()));
                //Pour effectuer assez d'opération proprement tout en limitant le nb de requetes vers la base, on passe par une requetes vers la bd pour chaque règle,
                //plutot que de passer par une requete pour chaque parcelle
                diagnosisBR.Merge(RunFertiDiagnosis(diagnosisKind, lFertiPlotView_toDiag, oadIdFertiPlots_List));
                SetDiagnosisOk(lFertiPlotView_toDiag);
                // When isVisual is false nothing is shown, but the merged result is still returned
                // to the caller.
                if (isVisual)
                {
                    DisplayDiagnosisBusinessResult(diagnosisBR, diagnosisLaunchSource, diagnosisKind);
                }
                // CurrentDiagnosis changes only when every step above finished without throwing.
                CurrentDiagnosis = diagnosisKind;
            }
            finally
            {
                Hourglass.StopWait();
            }
            return diagnosisBR;
        }
        #endregion
    }
}

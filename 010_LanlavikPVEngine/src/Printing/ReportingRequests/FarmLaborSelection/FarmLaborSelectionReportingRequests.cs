/*
 * Drives printing for a farm-labor selection. InitParameters and InitIterationParametersDic
 * prepare empty document parameters and a dictionary of per-iteration parameters keyed by
 * iteration request name, all built from the current selection and the default harvest year.
 * InitMainIterationConcept maps the main iteration's name to a concept kind. InitSelection then
 * uses that concept kind, through GetMainConceptIds, to extend the selected ids. When the
 * reporting engine asks for iteration data, NeedIterationData picks the iteration request matching
 * a top-level iteration's name, gives it its parameters and the shared state, and lets it load the
 * data.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmLaborSelection
{
    public class FarmLaborSelectionReportingRequests : ReportingRequestBase
    {
        /// <summary>
        /// CurrentConceptKind is what InitSelection passes to GetMainConceptIds as the selected
        /// concept, and that method only returns ids for the farm-labor concept.
        /// </summary>
        public FarmLaborSelectionReportingRequests()
        {
            CurrentConceptKind = ReportConceptKinds.ReportConceptSelectFarmLabor;
        }

        /// <summary>
        /// Before a top-level iteration is read, creates the request class whose StaticName equals
        /// the iteration's name and gives it that name's parameters. Iterations with a
        /// ParentIteration match none of these checks.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            base.NeedIterationData(sender, e);

            IterationParametersBase iteParam;

            if (e.Iteration.Name == FarmGroupFarmLaborIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmGroupFarmLaborIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                // TryGetValue leaves iteParam null when the name is missing, and casting null
                // succeeds, so the request then gets null parameters. A stored value of another
                // type would throw InvalidCastException.
                IterationParametersDic.TryGetValue(FarmGroupFarmLaborIterationRequest.StaticName, out iteParam);
                IterationRequest.IterationParameters = (FarmGroupFarmLaborIterationParameters)iteParam;
            }

            if (e.Iteration.Name == FarmIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(FarmIterationRequest.StaticName, out iteParam);
                IterationRequest.IterationParameters = (FarmIterationParameters)iteParam;
            }

            if (e.Iteration.Name == FarmLaborReportCropIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmLaborReportCropIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(FarmLaborReportCropIterationRequest.StaticName, out iteParam);
                IterationRequest.IterationParameters = (FarmLaborCropReportIterationParameters)iteParam;
            }

            if (e.Iteration.Name == FarmLaborReportOperationIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmLaborReportOperationIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(FarmLaborReportOperationIterationRequest.StaticName, out iteParam);
                IterationRequest.IterationParameters = (FarmLaborOperationReportIterationParameters)iteParam;
            }

            if (e.Iteration.Name == FarmLaborReportPlotIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmLaborReportPlotIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(FarmLaborReportPlotIterationRequest.StaticName, out iteParam);
                IterationRequest.IterationParameters = (FarmLaborPlotReportIterationParameters)iteParam;
            }

            if (e.Iteration.Name == FarmLaborReportSyntheticIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmLaborReportSyntheticIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(FarmLaborReportSyntheticIterationRequest.StaticName, out iteParam);
                IterationRequest.IterationParameters = (FarmLaborSyntheticReportIterationParameters)iteParam;
            }

            if (e.Iteration.Name == FarmLaborReportMonthIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmLaborReportMonthIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(FarmLaborReportMonthIterationRequest.StaticName, out iteParam);
                // Month and chrono both use the plain FarmLaborReportIterationParameters type,
                // matching what InitIterationParametersDic stores under their names.
                IterationRequest.IterationParameters = (FarmLaborReportIterationParameters)iteParam;
            }

            if (e.Iteration.Name == FarmLaborReportChronoIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmLaborReportChronoIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(FarmLaborReportChronoIterationRequest.StaticName, out iteParam);
                IterationRequest.IterationParameters = (FarmLaborReportIterationParameters)iteParam;
            }

            // Runs whatever IterationRequest holds after the checks above. When nothing matched,
            // that is the value left by the base call or by an earlier iteration.
            if (IterationRequest != null)
            {
                // The whole dictionary is handed over, not only this request's entry.
                IterationRequest.IterationParametersDic = IterationParametersDic;
                IterationRequest.Connect = Connect;
                IterationRequest.ReportingRequest = this;
                IterationRequest.DataContextIterationName = DataContextIterationName;
                IterationRequest.NeedIterationData(sender, e);
            }

            // Always returns true, whether or not a request was found.
            return true;
        }

        /// <summary>
        /// Builds the dictionary only once. When it already exists, nothing is added or refreshed,
        /// so a later change to DocumentParameters or the selection is not picked up.
        /// DocumentParameters and its DefaultFilterSettings must be set before the first call.
        /// </summary>
        public override void InitIterationParametersDic()
        {
            if (IterationParametersDic == null)
            {
                IterationParametersDic = new Dictionary<string, IterationParametersBase>();

                IterationParametersDic.Add(
                    FarmIterationRequest.StaticName,
                    new FarmIterationParameters
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });

                // Recherche des colonnes triées de la grille des exploitations
                SelectedConceptParameters SelectedConceptParam;
                // TryGetValue leaves SelectedConceptParam null when the farm-labor concept has no
                // entry, which leads to the branch without sorting.
                DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.ReportConceptSelectFarmLabor, out SelectedConceptParam);

                if (SelectedConceptParam != null && SelectedConceptParam.SortedColumns != null)
                {
                    // The group entry receives the selection as SelectedFarmLaborIds rather than
                    // SelectedIds, unlike the other entries.
                    IterationParametersDic.Add(
                        FarmGroupFarmLaborIterationRequest.StaticName,
                        new FarmGroupFarmLaborIterationParameters
                        {
                            SelectedFarmLaborIds = CurrentSelectedIds,
                            SortedColumns = SelectedConceptParam.SortedColumns,
                        });
                }
                else
                {
                    // SortedColumns stays at its default here.
                    IterationParametersDic.Add(
                        FarmGroupFarmLaborIterationRequest.StaticName,
                        new FarmGroupFarmLaborIterationParameters
                        {
                            SelectedFarmLaborIds = CurrentSelectedIds,
                        });
                }
              
                IterationParametersDic.Add(
                    FarmLaborReportPlotIterationRequest.StaticName,
                    new FarmLaborPlotReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });

                IterationParametersDic.Add(
                    FarmLaborReportOperationIterationRequest.StaticName,
                    new FarmLaborOperationReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });

                IterationParametersDic.Add(
                    FarmLaborReportCropIterationRequest.StaticName,
                    new FarmLaborCropReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });
                
                IterationParametersDic.Add(
                    FarmLaborReportSyntheticIterationRequest.StaticName,
                    new FarmLaborSyntheticReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });
                
                IterationParametersDic.Add(
                    FarmLaborReportMonthIterationRequest.StaticName,
                    new FarmLaborReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });

                IterationParametersDic.Add(
                    FarmLaborReportChronoIterationRequest.StaticName,
                    new FarmLaborReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });

                // The action-plot and action entries have no branch in NeedIterationData; a
                // request reaches them only through the shared dictionary.
                IterationParametersDic.Add(
                    FarmLaborReportActionPlotIterationRequest.StaticName,
                    new FarmLaborReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });

                IterationParametersDic.Add(
                    ActionIterationRequest.StaticName,
                    new ActionIterationParameters());
                
            }
        }

        /// <summary>
        /// Maps MainIterationName to a concept. The farm iteration gives the farm concept, the
        /// farm-labor group iteration gives the farm-labor concept, and any other name gives None.
        /// </summary>
        public override void InitMainIterationConcept(Iteration iteration)
        {
            MainIterationConcept = ReportConceptKinds.ReportConceptNone;

            if (MainIterationName == FarmIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.ReportConceptSelectFarm;
                return;
            }

            if (MainIterationName == FarmGroupFarmLaborIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.ReportConceptSelectFarmLabor;
                return;
            }

            MainIterationConcept = ReportConceptKinds.ReportConceptNone;
        }

        /// <summary>
        /// Détermination des éléments sélectionnés
        /// </summary>
        /// <param name="documentParameters"></param>
        /// <param name="iteration"></param>
        public override void InitSelection(DocumentParametersBase documentParameters, Iteration iteration)
        {
            // Identifiants sélectionnés
            var selectedIds = InitSelectionBase(documentParameters, iteration);

            // A null from InitSelectionBase leaves SelectedIds unchanged.
            if (selectedIds == null)
            {
                return;
            }

            // Passes CurrentSelectedIds rather than the list just built. For example, with the
            // farm main concept and three farm-labor ids selected, DefaultFilterSettings.FarmIds
            // is appended; with the farm-labor main concept, those three ids are appended.
            var mainConceptIds = GetMainConceptIds(MainIterationConcept, CurrentConceptKind, CurrentSelectedIds, documentParameters, Connect);
            // Null can come back when DefaultFilterSettings.FarmIds is itself null.
            if (mainConceptIds != null)
            {
                selectedIds.AddRange(mainConceptIds);
            }

            // On conserve les identifiants sélectionnés
            SelectedIds = selectedIds;
        }

        /// <summary>
        /// Obtention des identifiants des conceptes principaux
        /// </summary>
        /// <param name="mainConcept">Concept principal</param>
        /// <param name="selectedConcept">Le concept sélectionne</param>
        /// <param name="currentSelectedIds">L'ensemble des identifiants sélectionnes</param>
        /// <param name="documentParameters">Les paramètres du document</param>
        /// <param name="connect">Objet de connection</param>
        /// <returns></returns>
        public static List<Guid> GetMainConceptIds(ReportConceptKinds mainConcept, ReportConceptKinds selectedConcept,

            List<Guid> currentSelectedIds, DocumentParametersBase documentParameters, Connect connect = null)
        {
            // Starts empty, so an unmatched concept pair or an empty or null selection returns an
            // empty list.
            var mainConceptIds = new List<Guid>();
            // The scope option comes from DalHelper based on connect, which may be null.
            using (TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                DalHelper.GetConnectLocal(connect);

                if (mainConcept == ReportConceptKinds.ReportConceptSelectFarm)
                {
                    if (selectedConcept == ReportConceptKinds.ReportConceptSelectFarmLabor && currentSelectedIds != null && currentSelectedIds.Count > 0)
                    {
                        // Assigns the filter's FarmIds list itself, not a copy, and only when
                        // farm-labor ids are actually selected.
                        mainConceptIds = documentParameters.DefaultFilterSettings.FarmIds;
                    }
                }

                if (mainConcept == ReportConceptKinds.ReportConceptSelectFarmLabor
                    && selectedConcept == ReportConceptKinds.ReportConceptSelectFarmLabor
                    && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    // The caller's list is returned by reference, so the caller gets its own
                    // selection back.
                    mainConceptIds = currentSelectedIds;
                }
            }

            return mainConceptIds;
        }

        /// <summary>
        /// Replaces whatever the base call set with an empty FarmLaborSelectionDocumentParameters.
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            SpecificParameters = new FarmLaborSelectionDocumentParameters();
        }
    }
}

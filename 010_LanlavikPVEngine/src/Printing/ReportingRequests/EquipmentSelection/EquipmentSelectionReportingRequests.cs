/*
 * Shared base for reports whose selection is equipment. It seeds IterationParametersDic with one
 * parameters object per iteration kind: farm, farm-group equipment, and the plot, operation, crop
 * and synthetic report iterations. It also derives the main concept from the main iteration name
 * and extends the selection with farm or equipment IDs. When iteration data is requested for a
 * top-level iteration, NeedIterationData creates the matching iteration request and gives it the
 * selection, its parameters, the shared dictionary and the connection, then forwards the event to
 * it. Derived classes override InitParameters and InitIterationParametersDic to lay
 * report-specific settings over these defaults.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.Progiciel.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.EquipmentSelection
{
    public abstract class EquipmentSelectionReportingRequests : ReportingRequestBase
    {
        protected EquipmentSelectionReportingRequests()
        {
            // Sets equipment as the concept kind the user selects. InitSelection passes it to
            // GetMainConceptIds, which returns IDs only for the Equipment kind.
            CurrentConceptKind = ReportConceptKinds.Equipment;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only iterations with no parent get a new request below. For a nested iteration,
            // whatever request IterationRequest holds after the base call receives the event.
            base.NeedIterationData(sender, e);
            IterationParametersBase iterationParameters;
            if (e.Iteration.Name == FarmGroupEquipmentIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmGroupEquipmentIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                // TryGetValue leaves iterationParameters null when the key is missing, so the
                // request then gets null parameters. An entry of another type makes the cast throw
                // InvalidCastException.
                IterationParametersDic.TryGetValue(FarmGroupEquipmentIterationRequest.StaticName, out iterationParameters);
                IterationRequest.IterationParameters = (FarmGroupEquipmentIterationParameters)iterationParameters;
            }
            if (e.Iteration.Name == FarmIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(FarmIterationRequest.StaticName, out iterationParameters);
                IterationRequest.IterationParameters = (FarmIterationParameters)iterationParameters;
            }
            if (e.Iteration.Name == EquipmentReportCropIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new EquipmentReportCropIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(EquipmentReportCropIterationRequest.StaticName, out iterationParameters);
                IterationRequest.IterationParameters = (EquipmentCropReportIterationParameters)iterationParameters;
            }
            if (e.Iteration.Name == EquipmentReportOperationIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new EquipmentReportOperationIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(EquipmentReportOperationIterationRequest.StaticName, out iterationParameters);
                IterationRequest.IterationParameters = (EquipmentOperationReportIterationParameters)iterationParameters;
            }
            if (e.Iteration.Name == EquipmentReportPlotIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new EquipmentReportPlotIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(EquipmentReportPlotIterationRequest.StaticName, out iterationParameters);
                IterationRequest.IterationParameters = (EquipmentPlotReportIterationParameters)iterationParameters;
            }
            if (e.Iteration.Name == EquipmentReportSyntheticIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new EquipmentReportSyntheticIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(EquipmentReportSyntheticIterationRequest.StaticName, out iterationParameters);
                IterationRequest.IterationParameters = (EquipmentSyntheticReportIterationParameters)iterationParameters;
            }
            // Connects the request to the same parameter dictionary, connection and data-context
            // name as this object, plus a reference back to it, then forwards the event.
            if (IterationRequest != null)
            {
                IterationRequest.IterationParametersDic = IterationParametersDic;
                IterationRequest.Connect = Connect;
                IterationRequest.ReportingRequest = this;
                IterationRequest.DataContextIterationName = DataContextIterationName;
                IterationRequest.NeedIterationData(sender, e);
            }
            // Returns true in every case, even when no request received the event.
            return true;
        }

        public override void InitIterationParametersDic()
        {
            // Built only once: a non-null dictionary is kept as is, so these defaults never
            // overwrite earlier values. EquipmentReportReportingRequest replaces four entries
            // after this returns.
            if (IterationParametersDic == null)
            {
                // Entries start from CurrentSelectedIds and, where the type has one, the harvest
                // year of the document's default filter settings.
                IterationParametersDic = new Dictionary<string, IterationParametersBase>()
                {
                    {
                        FarmIterationRequest.StaticName,
                        new FarmIterationParameters()
                        {
                            SelectedIds = CurrentSelectedIds,
                            HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                        }
                    }
                };

                SelectedConceptParameters parameter;
                // TryGetValue leaves parameter null when no equipment concept settings exist. In
                // that case, and when SortedColumns is null, the farm-group entry is added without
                // sorting columns.
                DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.Equipment, out parameter);
                if (parameter != null && parameter.SortedColumns != null)
                {
                    IterationParametersDic.Add(FarmGroupEquipmentIterationRequest.StaticName,
                       new FarmGroupEquipmentIterationParameters()
                       {
                           WithCompanyEquipment = 0,
                           SelectedEquipmentIds = CurrentSelectedIds,
                           SortedColumns = parameter.SortedColumns
                       });
                }
                else
                {
                    IterationParametersDic.Add(FarmGroupEquipmentIterationRequest.StaticName,
                       new FarmGroupEquipmentIterationParameters()
                       {
                           WithCompanyEquipment = 0,
                           SelectedEquipmentIds = CurrentSelectedIds
                       });
                }
                // The four report iterations get the same selection and harvest year.
                // EquipmentReportReportingRequest later adds period kind, dates and page break.
                IterationParametersDic.Add(EquipmentReportPlotIterationRequest.StaticName,
                    new EquipmentPlotReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });
                IterationParametersDic.Add(EquipmentReportOperationIterationRequest.StaticName,
                    new EquipmentOperationReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });
                IterationParametersDic.Add(EquipmentReportCropIterationRequest.StaticName,
                    new EquipmentCropReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });
                IterationParametersDic.Add(EquipmentReportSyntheticIterationRequest.StaticName,
                    new EquipmentSyntheticReportIterationParameters()
                    {
                        SelectedIds = CurrentSelectedIds,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });
            }
        }

        public override void InitMainIterationConcept(Iteration iteration)
        {
            // Reset first so no earlier result survives. Any name other than the farm or
            // farm-group equipment iteration maps to None.
            MainIterationConcept = ReportConceptKinds.None;
            if (MainIterationName == FarmIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.Farm;
            }
            else if (MainIterationName == FarmGroupEquipmentIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.Equipment;
            }
            else
            {
                MainIterationConcept = ReportConceptKinds.None;
            }
        }

        public override void InitSelection(DocumentParametersBase documentParameters, Iteration iteration)
        {
            List<Guid> selectedIds = InitSelectionBase(documentParameters, iteration);
            // A null result from InitSelectionBase returns early and leaves SelectedIds unchanged.
            if (selectedIds == null) return;
            // Uses MainIterationConcept as set by InitMainIterationConcept; with None, an empty
            // list comes back and nothing is appended. Example: with main concept Farm and two
            // selected equipment IDs, the farm IDs of the default filter settings are appended.
            List<Guid> mainConceptIds = GetMainConceptIds(
                MainIterationConcept,
                CurrentConceptKind,
                CurrentSelectedIds,
                documentParameters,
                Connect);
            // The null check covers a null FarmIds in the default filter settings, which
            // GetMainConceptIds can return as is.
            if (mainConceptIds != null)
            {
                selectedIds.AddRange(mainConceptIds);
            }
            SelectedIds = selectedIds;
        }

        /// <summary>
        /// Returns an empty list unless equipment is the selected concept and at least one ID is
        /// selected. In that case, Farm yields DefaultFilterSettings.FarmIds and Equipment yields
        /// currentSelectedIds itself. Both are existing list objects, not copies, so changing the
        /// result changes the source list.
        /// </summary>
        public static List<Guid> GetMainConceptIds(
            ReportConceptKinds mainConcept,
            ReportConceptKinds selectedConcept,
            List<Guid> currentSelectedIds,
            DocumentParametersBase documentParameters,
            Connect connect = null)
        {
            List<Guid> ids = new List<Guid>();
            // DalHelper derives the scope option from connect, which may be null. The scope is
            // disposed when the block ends.
            using (TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                if (mainConcept == ReportConceptKinds.Farm)
                {
                    if (selectedConcept == ReportConceptKinds.Equipment &&
                        currentSelectedIds != null &&
                        currentSelectedIds.Count > 0)
                    {
                        ids = documentParameters.DefaultFilterSettings.FarmIds;
                    }
                }
                else if (mainConcept == ReportConceptKinds.Equipment)
                {
                    if (selectedConcept == ReportConceptKinds.Equipment &&
                        currentSelectedIds != null &&
                        currentSelectedIds.Count > 0)
                    {
                        ids = currentSelectedIds;
                    }
                }
            }
            return ids;
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            // EquipmentReportReportingRequest replaces this object right after calling the base,
            // so its own settings type is the one its other members cast to.
            SpecificParameters = new EquipmentSelectionDocumentParameters();
        }
    }
}

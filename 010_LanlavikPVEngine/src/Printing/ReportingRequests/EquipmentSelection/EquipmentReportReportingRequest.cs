/*
 * Prepares the equipment report. InitParameters loads the saved printing settings (page break,
 * period kind, date range) into SpecificParameters. InitIterationParametersDic then copies those
 * settings into the plot, crop, operation and synthetic iteration parameters that the base class
 * builds, and FilterReportIdsFromSettings picks report layouts by page-break mode. InitParameters
 * has to run before InitIterationParametersDic, because the latter casts SpecificParameters to
 * EquipmentReportDocumentParameters and reads its values. The page-break value therefore decides
 * both which reports are kept and what each report iteration receives.
 */
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.EquipmentSelection
{
    public class EquipmentReportReportingRequest : EquipmentSelectionReportingRequests
    {
        public override void InitIterationParametersDic()
        {
            // The base builds its default entries only when the dictionary is still null. The
            // blocks below rebuild four of them on every call, so current settings reach those
            // iterations even when the dictionary already existed.
            base.InitIterationParametersDic();
            IterationParametersBase iterationParameters;
            // Throws InvalidCastException if SpecificParameters holds another type, for example
            // when only the base InitParameters has run.
            EquipmentReportDocumentParameters specificParameters = (EquipmentReportDocumentParameters)SpecificParameters;
            // Each block runs only when the entry exists and has the expected type. The
            // replacement takes period kind, dates and page break from the document settings. Only
            // SelectedEquipmentId and HarvestYearId are carried over from the old entry, and
            // SelectedIds is not assigned on the new object here.
            if (IterationParametersDic.TryGetValue(EquipmentReportPlotIterationRequest.StaticName, out iterationParameters) && iterationParameters is EquipmentPlotReportIterationParameters)
            {
                EquipmentPlotReportIterationParameters plotIterationParameters = new EquipmentPlotReportIterationParameters()
                {
                    PeriodKindId = (int)specificParameters.PeriodKindId,
                    EndingDate = specificParameters.EndingDate,
                    StartingDate = specificParameters.StartingDate,
                    SelectedEquipmentId = ((EquipmentReportIterationParameters)(iterationParameters as EquipmentPlotReportIterationParameters)).SelectedEquipmentId,
                    HarvestYearId = ((EquipmentReportIterationParameters)(iterationParameters as EquipmentPlotReportIterationParameters)).HarvestYearId,
                    PageBreak = (int)specificParameters.PageBreak,
                };
                // Remove comes first because Dictionary.Add throws ArgumentException when the key
                // already exists.
                IterationParametersDic.Remove(EquipmentReportPlotIterationRequest.StaticName);
                IterationParametersDic.Add(EquipmentReportPlotIterationRequest.StaticName, plotIterationParameters);
            }
            // The crop, operation and synthetic blocks repeat the plot pattern, each with its own
            // parameter type and iteration name.
            if (IterationParametersDic.TryGetValue(EquipmentReportCropIterationRequest.StaticName, out iterationParameters) && iterationParameters is EquipmentCropReportIterationParameters)
            {
                EquipmentCropReportIterationParameters cropIterationParameters = new EquipmentCropReportIterationParameters()
                {
                    PeriodKindId = (int)specificParameters.PeriodKindId,
                    EndingDate = specificParameters.EndingDate,
                    StartingDate = specificParameters.StartingDate,
                    SelectedEquipmentId = ((EquipmentReportIterationParameters)(iterationParameters as EquipmentCropReportIterationParameters)).SelectedEquipmentId,
                    HarvestYearId = ((EquipmentReportIterationParameters)(iterationParameters as EquipmentCropReportIterationParameters)).HarvestYearId,
                    PageBreak = (int)specificParameters.PageBreak
                };
                IterationParametersDic.Remove(EquipmentReportCropIterationRequest.StaticName);
                IterationParametersDic.Add(EquipmentReportCropIterationRequest.StaticName, cropIterationParameters);
            }
            if (IterationParametersDic.TryGetValue(EquipmentReportOperationIterationRequest.StaticName, out iterationParameters) && iterationParameters is EquipmentOperationReportIterationParameters)
            {
                EquipmentOperationReportIterationParameters operationIterationParameters = new EquipmentOperationReportIterationParameters()
                {
                    PeriodKindId = (int)specificParameters.PeriodKindId,
                    EndingDate = specificParameters.EndingDate,
                    StartingDate = specificParameters.StartingDate,
                    SelectedEquipmentId = ((EquipmentReportIterationParameters)(iterationParameters as EquipmentOperationReportIterationParameters)).SelectedEquipmentId,
                    HarvestYearId = ((EquipmentReportIterationParameters)(iterationParameters as EquipmentOperationReportIterationParameters)).HarvestYearId,
                    PageBreak = (int)specificParameters.PageBreak
                };
                IterationParametersDic.Remove(EquipmentReportOperationIterationRequest.StaticName);
                IterationParametersDic.Add(EquipmentReportOperationIterationRequest.StaticName, operationIterationParameters);
            }
            if (IterationParametersDic.TryGetValue(EquipmentReportSyntheticIterationRequest.StaticName, out iterationParameters) && iterationParameters is EquipmentSyntheticReportIterationParameters)
            {
                EquipmentSyntheticReportIterationParameters syntheticIterationParameters = new EquipmentSyntheticReportIterationParameters()
                {
                    PeriodKindId = (int)specificParameters.PeriodKindId,
                    EndingDate = specificParameters.EndingDate,
                    StartingDate = specificParameters.StartingDate,
                    SelectedEquipmentId = ((EquipmentReportIterationParameters)(iterationParameters as EquipmentSyntheticReportIterationParameters)).SelectedEquipmentId,
                    HarvestYearId = ((EquipmentReportIterationParameters)(iterationParameters as EquipmentSyntheticReportIterationParameters)).HarvestYearId,
                    PageBreak = (int)specificParameters.PageBreak
                };
                IterationParametersDic.Remove(EquipmentReportSyntheticIterationRequest.StaticName);
                IterationParametersDic.Add(EquipmentReportSyntheticIterationRequest.StaticName, syntheticIterationParameters);
            }
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            PrintingSettingsService.PrintingSettingsService service = new PrintingSettingsService.PrintingSettingsService();
            // Settings are looked up per document and per context level. A null result or a null
            // Value keeps the defaults below.
            var userSettings = service.LoadEquipmentReportPrintingSettings(CurrentDocumentId, documentParameters.PrintingSettingContextLevel);
            // Defaults when nothing is saved are period kind 1, no start or end date, and page
            // break 0. With page break 0, FilterReportIdsFromSettings keeps no report at all.
            short periodKindId = 1;
            DateTime? datedebut = null;
            DateTime? datefin = null;
            short pageBreak = 0;
            if (userSettings?.Value != null)
            {
                pageBreak = (short)userSettings.Value.PageBreak;
                // Convert.ToInt16 throws OverflowException if the stored period kind lies outside
                // the short range.
                periodKindId = Convert.ToInt16(userSettings.Value.PeriodKindId);
                datedebut = userSettings.Value.StartingDate;
                datefin = userSettings.Value.EndingDate;
            }
            // Replaces the EquipmentSelectionDocumentParameters set by the base InitParameters, so
            // later casts to EquipmentReportDocumentParameters in this class succeed.
            SpecificParameters = new EquipmentReportDocumentParameters()
            {
                PageBreak = pageBreak,
                PeriodKindId = periodKindId,
                StartingDate = datedebut,
                EndingDate = datefin
            };
        }

        /// <summary>
        /// A report that contains the farm iteration is kept only when PageBreak is 2, and one
        /// without it only when PageBreak is 1. Any other value yields an empty list. Example: with
        /// layouts A (contains the farm iteration) and B (does not), PageBreak 2 gives [A] and
        /// PageBreak 1 gives [B].
        /// </summary>
        public override List<Guid> FilterReportIdsFromSettings(List<Guid> allReportIds, Guid groupingConceptId)
        {
            List<Guid> filtered = new List<Guid>();
            foreach (Guid reportId in allReportIds)
            {
                if (ReportContainsIteration(reportId, FarmIterationRequest.StaticName))
                {
                    if (((EquipmentReportDocumentParameters)SpecificParameters).PageBreak == 2)
                    {
                        filtered.Add(reportId);
                    }
                }
                else
                {
                    if (((EquipmentReportDocumentParameters)SpecificParameters).PageBreak == 1)
                    {
                        filtered.Add(reportId);
                    }
                }
            }
            // The input list is left unchanged; a new list in input order is returned.
            return filtered;
        }
    }
}

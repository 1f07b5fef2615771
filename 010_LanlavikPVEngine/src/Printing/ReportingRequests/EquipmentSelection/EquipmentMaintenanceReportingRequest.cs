/*
 * Prepares the parameters for an equipment-maintenance report. InitIterationParametersDic loads
 * the maintenance printing settings and the economic user settings, then registers one parameter
 * object per iteration name (equipment kinds, equipments, equipment groups, maintenance entries
 * and their supply and farm-labor sub-lists). Those entries share the period, dates, harvest year
 * and depreciation flag from the settings. InitParameters copies the same printing settings into
 * EquipmentMaintenanceDocumentParameters, falling back to defaults when they can't be loaded.
 * FilterReportIdsFromSettings reads the DisplayCost value from those parameters, so InitParameters
 * must run before it.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.EquipmentSelection
{
    public class EquipmentMaintenanceReportingRequest : EquipmentSelectionReportingRequests
    {
        /// <summary>
        /// Extends the base dictionary with entries keyed by each iteration request's StaticName.
        /// Both settings loads must succeed; if either fails, the method returns and the dictionary
        /// holds only what the base call added.
        /// </summary>
        public override void InitIterationParametersDic()
        {
            IterationParametersBase iteParam;
            // Fallback used when the base call registered no equipment-group entry, so the group
            // iteration still gets parameters below.
            var farmEquiGrpIterParameters = new FarmGroupEquipmentIterationParameters();

            base.InitIterationParametersDic();

            var printingSettingsService = new PrintingSettingsService.PrintingSettingsService();
            var businessResult = printingSettingsService.LoadEquipmentMaintenancePrintingSettings(CurrentDocumentId, DocumentParameters.PrintingSettingContextLevel);
            if (!businessResult.IsSuccess) return;
            var printingSettings = businessResult.Value;

            BusinessResult res;
            var settingService = new EconomicUserSettingsDalService();
            // The SupplyCostKindId from these economic settings is cast to SupplyCostKind for
            // every entry below that carries a cost kind.
            var econmicSettings = (EconomicUserSettings)settingService.LoadSettings(DocumentParameters.PrintingSettingContextLevel, out res);
            if (!res.IsSuccess) return;

            IterationParametersDic.Add(FarmEquipmentKindIterationRequest.StaticName,
                new FarmEquipmentKindIterationParameters
                {
                    SelectedIds = CurrentSelectedIds,
                    HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    PeriodKindId = printingSettings.PeriodKindId,
                    StartingDate = printingSettings.StartingDate,
                    EndingDate = printingSettings.EndingDate,
                    DisplayDepreciation = printingSettings.DisplayDepreciation
                });

            IterationParametersDic.Add(FarmEquipmentIterationRequest.StaticName,
                new FarmEquipmentIterationParameters
                {
                    SelectedIds = CurrentSelectedIds,
                    HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    PeriodKindId = printingSettings.PeriodKindId,
                    StartingDate = printingSettings.StartingDate,
                    EndingDate = printingSettings.EndingDate,
                    DisplayDepreciation = printingSettings.DisplayDepreciation,
                    SupplyCostKind = (SupplyCostKind)econmicSettings.SupplyCostKindId
                });

            // Dictionary.Add throws on a duplicate key, so an existing group entry from the base
            // call is taken out and then added back. Any fields it already had are kept, and only
            // the fields set below are overwritten.
            if (IterationParametersDic.TryGetValue(FarmGroupEquipmentIterationRequest.StaticName, out iteParam))
            {
                farmEquiGrpIterParameters = iteParam as FarmGroupEquipmentIterationParameters;
                IterationParametersDic.Remove(FarmGroupEquipmentIterationRequest.StaticName);
            }

            farmEquiGrpIterParameters.StartingDate = printingSettings.StartingDate;
            farmEquiGrpIterParameters.EndingDate = printingSettings.EndingDate;
            farmEquiGrpIterParameters.PeriodKindId = printingSettings.PeriodKindId;
            farmEquiGrpIterParameters.HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId;
            farmEquiGrpIterParameters.DisplayDepreciation = printingSettings.DisplayDepreciation;
            farmEquiGrpIterParameters.OnlyWithEquiMaint = true;
            IterationParametersDic.Add(FarmGroupEquipmentIterationRequest.StaticName, farmEquiGrpIterParameters);

            IterationParametersDic.Add(EquipmentMaintenanceIterationRequest.StaticName,
            new EquipmentMaintenanceIterationParameters
            {
                SelectedIds = CurrentSelectedIds,
                HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                PeriodKindId = printingSettings.PeriodKindId,
                StartingDate = printingSettings.StartingDate,
                EndingDate = printingSettings.EndingDate,
                DisplayDepreciation = printingSettings.DisplayDepreciation,
                SupplyCostKind = (SupplyCostKind)econmicSettings.SupplyCostKindId
            });

            // The supply and farm-labor sub-iterations receive only the cost kind, with no ids,
            // dates or harvest year.
            IterationParametersDic.Add(EquipmentMaintenanceSupplyIterationRequest.StaticName,
                    new EquipmentMaintenanceSupplyIterationParameters
                    {
                        SupplyCostKind = (SupplyCostKind)econmicSettings.SupplyCostKindId
                    });

            IterationParametersDic.Add(EquipmentMaintenanceFarmLaborIterationRequest.StaticName,
                    new EquipmentMaintenanceFarmLaborIterationParameters
                    {
                        SupplyCostKind = (SupplyCostKind)econmicSettings.SupplyCostKindId
                    });
        }

        /// <summary>
        /// Reads the same printing settings as InitIterationParametersDic, but a failed or empty
        /// load doesn't stop it, and the defaults below are used instead.
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            var printingSettingsService = new PrintingSettingsService.PrintingSettingsService();
            var businessResult = printingSettingsService.LoadEquipmentMaintenancePrintingSettings(CurrentDocumentId, documentParameters.PrintingSettingContextLevel);

            // Defaults are period kind 1, no date bounds, and cost and depreciation both 0. With
            // these, FilterReportIdsFromSettings keeps only reports without the economic field.
            short periodKindId = 1;
            DateTime? startingDate = null, endingDate = null;
            short displayCost = 0, displayDepreciation = 0;

            if (businessResult?.IsSuccess == true && businessResult.Value != null)
            {
                periodKindId = Convert.ToInt16(businessResult.Value.PeriodKindId);
                startingDate = businessResult.Value.StartingDate;
                endingDate = businessResult.Value.EndingDate;
                displayCost = Convert.ToInt16(businessResult.Value.DisplayCost);
                displayDepreciation = Convert.ToInt16(businessResult.Value.DisplayDepreciation);
            }

            SpecificParameters = new EquipmentMaintenanceDocumentParameters
            {
                PeriodKindId = periodKindId,
                StartingDate = startingDate,
                EndingDate = endingDate,
                DisplayCost = displayCost,
                DisplayDepreciation = displayDepreciation
            };
        }

        public EquipmentMaintenanceReportingRequest()
        {
        }

        /// <summary>
        /// Keeps a report only when having the marker field matches the cost setting. With
        /// DisplayCost 1, only reports containing the field stay; with any other value, only
        /// reports lacking it stay. The cast requires SpecificParameters to have been set by
        /// InitParameters.
        /// </summary>
        public override List<Guid> FilterReportIdsFromSettings(List<Guid> allReportIds, Guid groupingConceptId)
        {
            List<Guid> returnList = new List<Guid>();
            bool printEconomique = ((EquipmentMaintenanceDocumentParameters)SpecificParameters).DisplayCost == 1;

            foreach (var id in allReportIds)
            {
                bool containsEco = ReportContainsField(id, "NE_PAS_TRADUIRE_IFM_ECO");
                // Equivalent to printEconomique == containsEco.
                if (((!printEconomique) && (!containsEco)) || ((printEconomique) && (containsEco)))
                {
                    returnList.Add(id);
                }
            }
            return returnList;
        }
    }
}

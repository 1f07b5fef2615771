/*
 * Declares the printing settings operations for each document kind. Each kind has a load that
 * returns its settings wrapped in a BusinessResult, and every kind but one also has a save. Loads
 * are keyed by a document id and a context level, while saves take only the settings object. Saves
 * report their outcome in two shapes: most use an out BusinessResult parameter and four return a
 * BusinessResult, so a caller reads the result in whichever shape the method has.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Contract of the printing settings service: loads the settings of a document at a context level and saves
    /// them, one pair of methods per kind of document.
    /// </summary>
    public interface IPrintingSettingsService
    {
        /// <summary>
        /// Every load except the soil advances one takes this same pair of document id and context
        /// level. Each hands back the settings inside a BusinessResult rather than as a bare
        /// object, so the caller checks the result before using the settings.
        /// </summary>
        BusinessResult<WorkSheetPrintingSettings> LoadWorkSheetPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<StockPriceSupplyPrintingSettings> LoadStockPriceSupplyPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<EquipmentReportPrintingSettings> LoadEquipmentReportPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<FarmLaborReportPrintingSettings> LoadFarmLaborReportPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<RiskExposureReportPrintingSettings> LoadRiskExposureReportPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<EconomicMarginPrintingSettings> LoadEconomicMarginPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        /// <summary>
        /// This kind has a load but no matching save anywhere in this contract.
        /// </summary>
        BusinessResult<PrintingEconomicUserSettings> LoadPrintingEconomicUserSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<MapPrintingSettings> LoadMapPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<ConsumptionReportPrintingSettings> LoadConsumptionReportPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<TechnicalItineraryPrintingSettings> LoadTechnicalItineraryPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<EconomicTechnicalItineraryPrintingSettings> LoadEconomicTechnicalItineraryPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<ActionPrintingSettings> LoadActionPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<PurchaseReportPrintingSettings> LoadPurchaseReportPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<NFluxDeclarationPrintingSettings> LoadNFluxDeclarationPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<ComparisonOperationsPrintingSettings> LoadComparisonOperationsPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<SaleReportPrintingSettings> LoadSaleReportPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<EnvironmentalIndicatorsPrintingSettings> LoadEnvironmentalIndicatorsPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<WorkPlanPrintingSettings> LoadWorkPlanPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        /// <summary>
        /// The only load keyed by a filter object instead of a document id, so whatever identifies
        /// the soil advances document is carried on SoilAdvancesPrintingSettingsFilter.
        /// </summary>
        BusinessResult<SoilAdvancesPrintingSettings> LoadSoilAdvancesPrintingSettings(SoilAdvancesPrintingSettingsFilter filter, PVContextLevel contextLevel);

        BusinessResult<EquipmentMaintenancePrintingSettings> LoadEquipmentMaintenancePrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<CanadaGAPPrintingSettings> LoadCanadaGAPPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<ExternalTechnicalItineraryPrintingSettings> LoadExternalTechnicalItineraryPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<OngoingWorkPrintingSettings> LoadOngoingWorkPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        BusinessResult<PERPrintingSettings> LoadPERPrintingSettings(Guid documentId, PVContextLevel contextLevel);

        /// <summary>
        /// Saves take no document id or context level, so the settings object passed in is their
        /// only input. The outcome comes back through the out parameter, which C# requires the
        /// method to assign before it returns. The caller therefore reads businessResult after the
        /// call instead of a return value.
        /// </summary>
        void SaveWorkSheetPrintingSettings(WorkSheetPrintingSettings setting, out BusinessResult businessResult);

        void SaveStockPriceSupplyPrintingSettings(StockPriceSupplyPrintingSettings setting, out BusinessResult businessResult);

        void SaveEconomicMarginPrintingSettings(EconomicMarginPrintingSettings setting, out BusinessResult businessResult);

        void SaveMapPrintingSettings(MapPrintingSettings setting, out BusinessResult businessResult);

        void SaveEquipmentReportPrintingSettings(EquipmentReportPrintingSettings setting, out BusinessResult businessResult);

        void SaveFarmLaborReportPrintingSettings(FarmLaborReportPrintingSettings setting, out BusinessResult businessResult);

        void SaveRiskExposureReportPrintingSettings(RiskExposureReportPrintingSettings setting, out BusinessResult businessResult);

        void SaveConsumptionReportPrintingSettings(ConsumptionReportPrintingSettings setting, out BusinessResult businessResult);

        void SaveTechnicalItineraryPrintingSettings(TechnicalItineraryPrintingSettings setting, out BusinessResult businessResult);

        void SaveActionPrintingSettings(ActionPrintingSettings setting, out BusinessResult businessResult);

        void SaveEconomicTechnicalItineraryPrintingSettings(EconomicTechnicalItineraryPrintingSettings setting, out BusinessResult businessResult);

        /// <summary>
        /// One of four saves that return their BusinessResult instead of filling an out parameter;
        /// the others are the equipment maintenance, CanadaGAP and external technical itinerary
        /// saves.
        /// </summary>
        BusinessResult SavePurchaseReportPrintingSettings(PurchaseReportPrintingSettings setting);

        void SaveNFluxDeclarationPrintingSettings(NFluxDeclarationPrintingSettings settings, out BusinessResult businessResult);

        void SaveComparisonOperationsPrintingSettings(ComparisonOperationsPrintingSettings setting, out BusinessResult businessResult);

        void SaveSaleReportPrintingSettings(SaleReportPrintingSettings settings, out BusinessResult businessResult);

        void SaveEnvironmentalIndicatorsPrintingSettings(EnvironmentalIndicatorsPrintingSettings setting, out BusinessResult businessResult);

        void SaveWorkPlanPrintingSettings(WorkPlanPrintingSettings setting, out BusinessResult businessResult);

        /// <summary>
        /// Paired with the filter-based load above: the save takes the settings object alone, while
        /// the load needs a SoilAdvancesPrintingSettingsFilter.
        /// </summary>
        void SaveSoilAdvancesPrintingSettings(SoilAdvancesPrintingSettings setting, out BusinessResult businessResult);

        /// <summary>
        /// Returns its BusinessResult directly, like the purchase report save.
        /// </summary>
        BusinessResult SaveEquipmentMaintenancePrintingSettings(EquipmentMaintenancePrintingSettings setting);

        BusinessResult SaveCanadaGAPPrintingSettings(CanadaGAPPrintingSettings settings);

        BusinessResult SaveExternalTechnicalItineraryPrintingSettings(ExternalTechnicalItineraryPrintingSettings settings);

        void SaveOngoingWorkPrintingSettings(OngoingWorkPrintingSettings setting, out BusinessResult businessResult);

        /// <summary>
        /// Reports through the out parameter like most saves, and the PER load above is its
        /// counterpart.
        /// </summary>
        void SavePERPrintingSettings(PERPrintingSettings setting, out BusinessResult businessResult);
    }
}

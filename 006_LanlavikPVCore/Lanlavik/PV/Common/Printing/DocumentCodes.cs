namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Codes of the printed documents.</summary>
    public enum DocumentCodes
    {
        PrintingCanadaGAPTraceabilityList = 1,
        PrintingCanadaGAPHarvestTraceability = 2,
        PrintingProductsConsumption,
        PrintingFarmLaborReport,
        // Documents the printing requests test the current document against (numbers chosen past the last).
        AnnualActivityIndicatorsDocument = 5,
        DeclarationNFluxTable,
        GestionCultureETR,
        ListPlotWorkHarvestingList,
        ListPlotWorkNoActionList,
        MargeEconomique,
        ParcellesEtablissements,
        PerformancesPerAreaUnit,
        PerformancesPerplotUnit,
        PlantInputsBalanceReport,
        PlotListBusiness,
        PlotListFarm,
        PlotListOrganization,
        PlotSelection,
        PlotSelectionPrinting,
        PlotSelectionWithAction,
        RapportDetailCulture,
        ConsulterHistoriqueImports = 22,
        CustomerMigrationDocument = 23,
        DocumentReportingImport = 24,
        EditionHistory = 25,
        ExportReport = 26,
        Import = 27,
        MobileDeviceResult = 28,
        REP_Export = 29,
        SyncTraceReport = 30,
        SynchronizationReport = 31
    }
}

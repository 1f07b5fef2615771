namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Concepts a report is printed for; those grouped printing may print carry IsGroupPrintable.</summary>
    public enum ReportConceptKinds
    {
        None = 0,
        [IsGroupPrintable]
        Plot = 1,
        [IsGroupPrintable]
        Farm = 2,
        Equipment = 3,
        Harvest = 4,
        Action = 5,
        Supply = 6,
        HarvestYear = 7,

        // The concepts, selections and main iterations the reporting requests of 010 Printing name.
        ReportConceptNone = None,
        Company = 8,
        CadastralPlot = 9,
        Crop = 10,
        EffluentStock = 11,
        Exploitation = 12,
        FarmConcept = 13,
        FarmGroup = 14,
        FarmMainIteration = 15,
        FarmSelection = 16,
        ReportConceptSelectFarm = 17,
        FarmLaborSelection = 18,
        ReportConceptSelectFarmLabor = 19,
        FertilizerDeliveryNote = 20,
        FertilizerDeliveryNoteSelection = 21,
        ActionSelection = 22,
        EquipmentSelection = 23,
        HarvestSelection = 24,
        HarvestYearSelection = 25,
        MaintenanceIndicatorRange = 26,
        PlotActionSupportCrop = 27,
        PlotCriteria = 28,
        PlotSelection = 29,
        PlotSupport = 30,
        SpreadingUnitSelection = 31,
        SupplyActionPlot = 32,
        Support = 33,
        TaskPVLog = 34,
        Variety = 35,
        Category = 36,
        EditionHistoryOneSdh = 37,
        Export = 38,
        ExportLogError = 39,
        Import = 40,
        ImportRaster = 41,
        MobileDeviceResult = 42,
        SyncTraceReport = 43,
        TaskPVWithManyTaskPVLog = 44,
        TaskPvInstance = 45
    }
}

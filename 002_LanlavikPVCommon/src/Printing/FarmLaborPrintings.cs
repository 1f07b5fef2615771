namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The printings of farm labors the farm labor print screens offer (reports, plans, exports). The numbers are chosen (the first commit gives none): the names in alphabetical order
    /// from 1.
    /// </summary>
    public enum FarmLaborPrintings
    {
        DailyWorkPlaning = 1,
        ExportInventoryToDataterminal = 2,
        ExportSaveToSearchDirectory = 3,
        ExportToDataterminal = 4,
        FarmLabor = 5,
        FarmLaborReport = 6,
        FarmLaborReportByCrop = 7,
        FarmLaborReportByField = 8,
        FarmLaborReportByGroup = 9,
        FarmLaborReportByMonth = 10,
        FarmLaborReportByOperation = 11,
        GeneralFarmPlan = 12,
        GlobalProduct = 13
    }
}

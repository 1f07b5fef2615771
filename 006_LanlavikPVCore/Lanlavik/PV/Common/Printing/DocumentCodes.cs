namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Codes of the printed documents.</summary>
    public enum DocumentCodes
    {
        PrintingCanadaGAPTraceabilityList = 1,
        PrintingCanadaGAPHarvestTraceability = 2,
        PrintingProductsConsumption,
        PrintingFarmLaborReport
    }
}

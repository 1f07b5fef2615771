namespace Lanlavik.PV.Common.Analysis
{
    /// <summary>Trace-element and heavy-metal analysis data; the number of each member is the Id of its analysis data (PV_System.AnalysisData).</summary>
    public enum MicronutrientsAnalysisDatas
    {
        Zinc = 201,

        Manganese = 202,

        Copper = 203,

        Iron = 204,

        Boron = 205,

        Aluminum = 206,

        Molybdenum = 207,

        Arsenic = 208,

        Cadmium = 209,

        Chromium = 210,

        Mercury = 211,

        Nickel = 212,

        Lead = 213,

        Selenium = 214,

        // The name the soil analysis DAL gives aluminum.
        Aluminium = Aluminum,

        // The boron of an irrigation water analysis, numbered as Engine's IrrigationWaterAnalysisDataEnum.B.
        Bore = 31
    }
}

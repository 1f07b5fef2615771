namespace Lanlavik.PV.Common.Analysis
{
    /// <summary>Element and soil-characteristic analysis data; the number of each member is the Id of its analysis data (PV_System.AnalysisData).</summary>
    public enum ElementsAnalysisDatas
    {
        Phosphorus = 101,

        Potassium = 102,

        Calcium = 103,

        Magnesium = 104,

        Sodium = 105,

        Sulfur = 106,

        SolubleSalts = 107,

        KMgRatio = 108,

        NitricN = 109,

        AmmoniacalN = 110,

        MineralN = 111,

        OrganicN = 112,

        H2OpH = 113,

        KClpH = 114,

        TotalCaCO3 = 115,

        FreeCaCO3 = 116,

        IPC = 117,

        CEC = 118,

        TotalCarbon = 119,

        CNRatio = 120,

        OrganicMatter = 121,

        NTotal = 122,

        // The names the secondary-object service gives these data; CECSaturation's number is chosen.
        AmmoniaN = AmmoniacalN,
        TotalNitrogen = NTotal,
        CECSaturation = 123,
        P2O5Assimilable = Phosphorus,
        K2OAssimilable = Potassium,
        MgOAssimilable = Magnesium,

        // The names the soil analysis DAL gives these data.
        CationExchangeCapacity = CEC,
        CationExchangeCapacitySaturation = CECSaturation,
        InorganicPartOfClay = IPC,

        // The names the client's leaf analysis and fertilizing screens give these data.
        CalciumOxyde = Calcium,
        MagnesiumOxyde = Magnesium,
        P2O5Soil = Phosphorus,
        K2OSoil = Potassium,
        MgOSoil = Magnesium,

        // The boron the leaf analysis DAL loads beside MicronutrientsAnalysisDatas.Boron, outside both of its
        // default-unit groups; its number is chosen.
        Boron = 124,

        // Irrigation water analysis data, numbered as Engine's IrrigationWaterAnalysisDataEnum.
        EchPhosphorus = 8,
        EchPotassium = 9,
        EchCalcium = 10,
        EchMagnesium = 11,
        EchSodium = 12,
        EchpH = 16,
        EchTotalNitrogen = 24,
        EchChlorides = 41,
        EchBicarbonates = 42,
        EchElectricalConductivity = 43,
        EchSodiumAbsorptionRatio = 44
    }
}

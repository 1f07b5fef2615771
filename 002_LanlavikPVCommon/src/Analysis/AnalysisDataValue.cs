/*
 * Gives every soil-analysis value one enum whose numbers are the analysis-data Ids defined in
 * ElementsAnalysisDatas, GranulometricAnalysisDatas and MicronutrientsAnalysisDatas. An enum value
 * and its stored Id therefore convert with a plain cast. Each source must be an integral constant
 * for the enum to compile.
 */
using Lanlavik.PV.Common.Analysis.SoilAnalysis;

namespace Lanlavik.PV.Common.Analysis
{
    /// <summary>
    /// The analysis data a soil analysis saves, by the Id of their analysis data (PV_System.AnalysisData): the numbers of
    /// <see cref="ElementsAnalysisDatas"/>, <see cref="GranulometricAnalysisDatas"/> and <see cref="MicronutrientsAnalysisDatas"/>.
    /// </summary>
    public enum AnalysisDataValue
    {
        // Elements
        Calcium = ElementsAnalysisDatas.Calcium,
        /// <summary>
        /// Member names may differ from their source constants (CEC, CECSaturation and IPC here);
        /// the number links them, not the name.
        /// </summary>
        CationExchangeCapacity = ElementsAnalysisDatas.CEC,
        CationExchangeCapacitySaturation = ElementsAnalysisDatas.CECSaturation,
        CNRatio = ElementsAnalysisDatas.CNRatio,
        FreeCaCO3 = ElementsAnalysisDatas.FreeCaCO3,
        H2OpH = ElementsAnalysisDatas.H2OpH,
        InorganicPartOfClay = ElementsAnalysisDatas.IPC,
        KClpH = ElementsAnalysisDatas.KClpH,
        KMgRatio = ElementsAnalysisDatas.KMgRatio,
        Magnesium = ElementsAnalysisDatas.Magnesium,
        OrganicMatter = ElementsAnalysisDatas.OrganicMatter,
        Phosphorus = ElementsAnalysisDatas.Phosphorus,
        Potassium = ElementsAnalysisDatas.Potassium,
        Sodium = ElementsAnalysisDatas.Sodium,
        SolubleSalts = ElementsAnalysisDatas.SolubleSalts,
        Sulfur = ElementsAnalysisDatas.Sulfur,
        TotalCaCO3 = ElementsAnalysisDatas.TotalCaCO3,
        TotalCarbon = ElementsAnalysisDatas.TotalCarbon,
        TotalNitrogen = ElementsAnalysisDatas.TotalNitrogen,
        NitricN = ElementsAnalysisDatas.NitricN,
        AmmoniacalN = ElementsAnalysisDatas.AmmoniacalN,
        MineralN = ElementsAnalysisDatas.MineralN,
        OrganicN = ElementsAnalysisDatas.OrganicN,

        // Granulometry
        Clay = GranulometricAnalysisDatas.Clay,
        /// <summary>
        /// If two groups ever share a number, the enum still compiles but both names map to one
        /// value, and converting that value back to a name yields only one of them.
        /// </summary>
        CoarseSand = GranulometricAnalysisDatas.CoarseSand,
        CoarseSilt = GranulometricAnalysisDatas.CoarseSilt,
        Cobble = GranulometricAnalysisDatas.Cobble,
        FineSand = GranulometricAnalysisDatas.FineSand,
        FineSilt = GranulometricAnalysisDatas.FineSilt,
        Gravel = GranulometricAnalysisDatas.Gravel,

        // Micronutrients
        Aluminum = MicronutrientsAnalysisDatas.Aluminum,
        /// <summary>
        /// Micronutrient Ids come last. An analysis data with no member here can only be handled as
        /// a raw number once cast to this enum.
        /// </summary>
        Arsenic = MicronutrientsAnalysisDatas.Arsenic,
        Boron = MicronutrientsAnalysisDatas.Boron,
        Cadmium = MicronutrientsAnalysisDatas.Cadmium,
        Chromium = MicronutrientsAnalysisDatas.Chromium,
        Copper = MicronutrientsAnalysisDatas.Copper,
        Iron = MicronutrientsAnalysisDatas.Iron,
        Lead = MicronutrientsAnalysisDatas.Lead,
        Manganese = MicronutrientsAnalysisDatas.Manganese,
        Mercury = MicronutrientsAnalysisDatas.Mercury,
        Molybdenum = MicronutrientsAnalysisDatas.Molybdenum,
        Nickel = MicronutrientsAnalysisDatas.Nickel,
        Selenium = MicronutrientsAnalysisDatas.Selenium,
        Zinc = MicronutrientsAnalysisDatas.Zinc
    }
}

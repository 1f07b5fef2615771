/*
 * Gives the soil-analysis data numbers of ElementsAnalysisDatas the names the print uses. No
 * number is written here, so a change in ElementsAnalysisDatas changes these values on the next
 * build.
 */
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Analysis data ids of a soil analysis (PV.SoilAnalysis_AnalysisData.AnalysisDataId) as the soil analysis print
    /// names them: numbers of <see cref="ElementsAnalysisDatas"/>.
    /// </summary>
    public enum AnalysisDataKind
    {
        /// <summary>
        /// Only the name differs: PPhosphorus holds the number of Phosphorus.
        /// </summary>
        PPhosphorus = ElementsAnalysisDatas.Phosphorus,
        Potassium = ElementsAnalysisDatas.Potassium,
        Calcium = ElementsAnalysisDatas.Calcium,
        Magnesium = ElementsAnalysisDatas.Magnesium,
        Sulfur = ElementsAnalysisDatas.Sulfur,
        NitricN = ElementsAnalysisDatas.NitricN,
        AmmoniacalN = ElementsAnalysisDatas.AmmoniacalN,
        MineralN = ElementsAnalysisDatas.MineralN,
        OrganicN = ElementsAnalysisDatas.OrganicN,
        /// <summary>
        /// The pH names reverse those of ElementsAnalysisDatas: PHWater takes H2OpH and PHKCL takes
        /// KClpH.
        /// </summary>
        PHWater = ElementsAnalysisDatas.H2OpH,
        PHKCL = ElementsAnalysisDatas.KClpH,
        TotalCaCO3 = ElementsAnalysisDatas.TotalCaCO3,
        FreeCaCO3 = ElementsAnalysisDatas.FreeCaCO3,
        TotalCarbon = ElementsAnalysisDatas.TotalCarbon,
        CNRatio = ElementsAnalysisDatas.CNRatio,
        OrganicMatter = ElementsAnalysisDatas.OrganicMatter,
        NTotal = ElementsAnalysisDatas.NTotal
    }
}

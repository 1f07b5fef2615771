namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// The measurements of an irrigation water analysis by their analysis data id (the numbers 007's
    /// IrrigationWaterAnalysisDataTable writes them with).
    /// </summary>
    public enum IrrigationWaterAnalysisDataEnum
    {
        P2O5 = 8,
        K2O = 9,
        Ca = 10,
        Mg = 11,
        Na = 12,
        pH = 16,
        N = 24,
        B = 31,
        Chlorure = 41,
        HCO3 = 42,
        /// <summary>Electrical conductivity.</summary>
        Ce = 43,
        SodiumAbsorptionRatio = 44
    }
}

namespace Lanlavik.PV.Engine.PAC
{
    /// <summary>
    /// Figures computed by PACIndicatorCalc.
    /// </summary>
    public class PACIndicatorCalcData
    {
        public decimal CultivatedArableSurface { get; set; }

        /// <summary>
        /// Weighted IAE surface on the STA values; null while it has not been computed.
        /// </summary>
        public decimal? IAE_STA { get; set; }
    }
}

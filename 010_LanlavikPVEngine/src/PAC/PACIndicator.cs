namespace Lanlavik.PV.Engine.PAC
{
    /// <summary>
    /// PAC indicators of one farm and harvest year: the surfaces read from the database, and the
    /// figures PACIndicatorCalc computes from them.
    /// </summary>
    public class PACIndicator
    {
        public PACIndicatorReadData ReadData { get; set; }

        public PACIndicatorCalcData CalcData { get; set; }
    }
}

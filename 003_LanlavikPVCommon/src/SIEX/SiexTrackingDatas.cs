namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>The answer of the SIEX service to the state request of a tracker.</summary>
    public class SiexTrackingDatas
    {
        public SiexTrackingDataResult SiexTrackingDataResult { get; set; }
    }
}

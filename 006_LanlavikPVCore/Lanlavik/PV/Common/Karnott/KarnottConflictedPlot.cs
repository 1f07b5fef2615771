namespace Lanlavik.PV.Common.Karnott
{
    /// <summary>Two Karnott plots (by their indexes) overlapping in space and time.</summary>
    public class KarnottConflictedPlot
    {
        public int FirstKey { get; set; }

        public int SecondKey { get; set; }
    }
}

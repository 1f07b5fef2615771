namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Yields of a plot's crop over the six previous harvest years; null for a year not filled in.</summary>
    public class PlotYieldHistory
    {
        public decimal? YieldMinusOne { get; set; }

        public decimal? YieldMinusTwo { get; set; }

        public decimal? YieldMinusThree { get; set; }

        public decimal? YieldMinusFour { get; set; }

        public decimal? YieldMinusFive { get; set; }

        public decimal? YieldMinusSix { get; set; }
    }
}

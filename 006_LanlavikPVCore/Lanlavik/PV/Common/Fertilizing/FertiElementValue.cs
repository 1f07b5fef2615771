namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A value of one element of a plot's fertilization plan (the dose before intake), with the method that
    /// gave it and, for nitrogen, the remains it is corrected with.</summary>
    public class FertiElementValue
    {
        public FertiElements FertiElement { get; set; }

        public decimal? Value { get; set; }

        /// <summary>Code of the fertilization method (empty when none).</summary>
        public string MethodCode { get; set; }

        /// <summary>Corrected remains of the plot (Plot.CorrectedRemains).</summary>
        public int? CorrectedRemains { get; set; }

        /// <summary>Remains after winter of the plan (FertiPlotResult.RemainsAfterWinter).</summary>
        public decimal? RemainsAfterWinter { get; set; }

        /// <summary>Apparent use coefficient of nitrogen (FertiPlotResult.UseApparentCoeff).</summary>
        public decimal? AppCoeffUse { get; set; }
    }
}

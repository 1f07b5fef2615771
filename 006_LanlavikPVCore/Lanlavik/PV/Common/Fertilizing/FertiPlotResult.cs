namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of an element on a fertilizing plot (PV.FertiPlotResult): the method and main formula it was computed with, and its doses.</summary>
    public class FertiPlotResult
    {
        public string MethodCode { get; set; }

        public string MainFormulaCode { get; set; }

        public decimal? DoseBeforeIntake { get; set; }

        public decimal? DoseAfterIntake { get; set; }

        public decimal? InclusiveDoseBeforeIntakeCrop { get; set; }

        public bool IsToBeInitialized { get; set; }

        /// <summary>The method of the element's computation.</summary>
        public Guid FertiMethodId { get; set; }

        public bool HasMethodChanged { get; set; }

        public decimal? MineralIntakeDose { get; set; }

        public decimal? OrganicIntakeDose { get; set; }
    }
}

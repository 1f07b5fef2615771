namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Nitrogen fertilizing data of a plot: the dose planned before intakes, the intakes realized and the remains planned.</summary>
    public class PlotFertiData
    {
        public decimal? NDoseBeforeIntake { get; set; }

        /// <summary>The theoretical N dose before intakes, as the fertilizing plan computed it (TheoricDoseBeforeIntake).</summary>
        public decimal? NTheoricDoseBeforeIntake { get; set; }

        /// <summary>The apparent use coefficient of the fertilizing plan (UseApparentCoeff).</summary>
        public decimal? AppCoeffUse { get; set; }

        public decimal? NRealizedOrganicIntakeDose { get; set; }

        public decimal? NRealizedMineralIntakeDose { get; set; }

        public decimal? PlannedRemains { get; set; }

        /// <summary>The crop the fertilizing plan was made for.</summary>
        public System.Guid? FertiPlotCropId { get; set; }

        /// <summary>Main N formula of the fertilizing plan.</summary>
        public string MainFormulaCode { get; set; }
    }
}

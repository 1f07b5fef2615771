namespace Lanlavik.PV.Common.Import
{
    /// <summary>The converter (PV.IEConverter) an import/export's format is read or written with: the converter row itself.</summary>
    public class IEConverter : DllConverter
    {
        /// <summary>The intra-plot settings (a modulation or analysis file).</summary>
        public IntraPlotParameters IntraPlotParameter { get; set; }

        /// <summary>The accounting settings.</summary>
        public BellatroComptaParameters BellatroComptaParameters { get; set; }
    }
}

using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// The intra-plot settings of an import's converter: the kind of data the file brings, the N, P and K contents of the
    /// fertilizer, and the names of the file's columns that hold the advised dose and each element (N, P, K, Ca, Mg, pH).
    /// </summary>
    public class IntraPlotParameters
    {
        public IntraPlotDataKinds DataIntraPlotDataKind { get; set; }

        public decimal? NContent { get; set; }

        public decimal? PContent { get; set; }

        public decimal? KContent { get; set; }

        public string AdviseDoseColumnName { get; set; }

        public string NColumnName { get; set; }

        public string PColumnName { get; set; }

        public string KColumnName { get; set; }

        public string CaColumnName { get; set; }

        public string MgColumnName { get; set; }

        public string PHColumnName { get; set; }
    }
}

/*
 * Holds a plot's rainfall as twelve nullable monthly values plus a yearly one, along with the kind
 * of source they came from.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Rainfall of a plot used by the fertilizing calculation.</summary>
    public class FertiPlotPluvio
    {
        public PluvioDataSourceKind DataSourceKind { get; set; }

        public decimal? PluvioApril { get; set; }

        public decimal? PluvioAugust { get; set; }

        public decimal? PluvioDecember { get; set; }

        public decimal? PluvioFebruary { get; set; }

        public decimal? PluvioJanuary { get; set; }

        public decimal? PluvioJuly { get; set; }

        public decimal? PluvioJune { get; set; }

        public decimal? PluvioMarch { get; set; }

        public decimal? PluvioMay { get; set; }

        public decimal? PluvioNovember { get; set; }

        public decimal? PluvioOctober { get; set; }

        public decimal? PluvioSeptember { get; set; }

        /// <summary>
        /// PluvioYear is stored rather than summed from the months, so it can differ from their
        /// total or be set while the months are null.
        /// </summary>
        public decimal? PluvioYear { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>
    /// A crop of the fertilizing repository as the lists show it, with its N, P and K exports per meadow destination
    /// (grazed, ensiled, hay, mown...) and per residue handling (exported, buried or burned, exported straws).
    /// </summary>
    public class LookupFertiCrop
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public decimal? IntensiveGrazedExportN { get; set; }

        public decimal? IntensiveGrazedExportP { get; set; }

        public decimal? IntensiveGrazedExportK { get; set; }

        public decimal? GrazedExportN { get; set; }

        public decimal? GrazedExportP { get; set; }

        public decimal? GrazedExportK { get; set; }

        public decimal? EnsiledExportN { get; set; }

        public decimal? EnsiledExportP { get; set; }

        public decimal? EnsiledExportK { get; set; }

        public decimal? BeribbonedExportN { get; set; }

        public decimal? BeribbonedExportP { get; set; }

        public decimal? BeribbonedExportK { get; set; }

        public decimal? MownExportN { get; set; }

        public decimal? MownExportP { get; set; }

        public decimal? MownExportK { get; set; }

        public decimal? LateMownExportN { get; set; }

        public decimal? LateMownExportP { get; set; }

        public decimal? LateMownExportK { get; set; }

        public decimal? GrazedAndMownExportN { get; set; }

        public decimal? GrazedAndMownExportP { get; set; }

        public decimal? GrazedAndMownExportK { get; set; }

        public decimal? GreenCutExportN { get; set; }

        public decimal? GreenCutExportP { get; set; }

        public decimal? GreenCutExportK { get; set; }

        public decimal? ExportedResiduesN { get; set; }

        public decimal? ExportedResiduesP { get; set; }

        public decimal? ExportedResiduesK { get; set; }

        public decimal? BuriedOrBurnedResiduesN { get; set; }

        public decimal? BuriedOrBurnedResiduesP { get; set; }

        public decimal? BuriedOrBurnedResiduesK { get; set; }

        public decimal? ExportedStrawsN { get; set; }

        public decimal? ExportedStrawsP { get; set; }

        public decimal? ExportedStrawsK { get; set; }

        public string Code { get; set; }

        public short IsVisible { get; set; }

        /// <summary>The category the crop counts in for the feed balance, and its coefficient there.</summary>
        public FeedBalanceCategory FeedBalanceCategory { get; set; }

        public decimal? FeedBalanceCoefficient { get; set; }
    }
}

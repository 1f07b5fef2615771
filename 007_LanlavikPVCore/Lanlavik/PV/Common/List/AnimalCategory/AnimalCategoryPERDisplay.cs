namespace Lanlavik.PV.Common.List.AnimalCategory
{
    /// <summary>Which values of an animal category the PER (effluent) screens show (PV.AnimalCategoryPERDisplay); null when
    /// the category has no display row.</summary>
    public class AnimalCategoryPERDisplay
    {
        public bool? MilkProductionDisplay { get; set; }

        public bool? TotalConcentrateDisplay { get; set; }

        public bool? FreeStallDisplay { get; set; }

        public bool? AverageDailyGainDisplay { get; set; }

        public bool? LiveWeightDisplay { get; set; }

        public bool? CustomFodderConsumptionDisplay { get; set; }

        public bool? SummeringConcentrateDisplay { get; set; }

        public bool? GrassConsumptionDisplay { get; set; }
    }
}

using Lanlavik.PV.Common.List.AnimalCategory;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// One average-livestock line of the farm for the PER synthesis: the herd, its per-head production and fodder, and the
    /// days it spends coursing, on meadow and summering; the synthesis fills in the annual production and N stocks.
    /// </summary>
    public class PERSynthesisAnimalItem
    {
        public AnimalCategoryKinds AnimalCategory { get; set; }

        public bool IsOstrich { get; set; }

        public decimal Quantity { get; set; }

        public decimal CorrectedQuantity { get; set; }

        public AverageLivestockPERType Type { get; set; }

        public int MilkProduction { get; set; }

        public decimal TotalConcentrate { get; set; }

        public int AverageDailyGain { get; set; }

        public int LiveWeight { get; set; }

        public decimal YearConsommation { get; set; }

        public decimal? CustomFodderConsumption { get; set; }

        public decimal NProduction { get; set; }

        public decimal PProduction { get; set; }

        public bool FreeStall { get; set; }

        public decimal CourseTimeDay { get; set; }

        public decimal CourseTimeNumber { get; set; }

        public decimal MeadowPresenceDay { get; set; }

        public decimal MeadowPresenceHour { get; set; }

        public decimal MeadowPresenceNumber { get; set; }

        public int FertilizerProductionKindId { get; set; }

        public decimal GrassConsumption { get; set; }

        public decimal SummeringDay { get; set; }

        public decimal SummeringNumber { get; set; }

        public decimal SummeringConcentrate { get; set; }

        public decimal? NAnnualProduction { get; set; }

        public decimal? PAnnualProduction { get; set; }

        public decimal NStockCoursing { get; set; }

        public decimal NStockMeadow { get; set; }
    }
}

using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The animal part of the Suisse-Bilanz: the herds, fodder and norm crops it reads, and the totals it computes.</summary>
    public class SuissBilanzAnimalSynthesis
    {
        public List<PERSynthesisAnimalItem> Animals { get; set; }

        public List<PERSynthesisFodder> Fodders { get; set; }

        public List<PERSynthesisNormCrop> NormCrops { get; set; }

        public decimal TotalFodderConso { get; set; }

        public decimal TotalAnnualNProduction { get; set; }

        public decimal TotalAnnualPProduction { get; set; }

        public decimal TotalNStockCoursing { get; set; }

        public decimal TotalNStockMeadow { get; set; }

        public decimal TotalNStockStallWithoutManure { get; set; }
    }
}

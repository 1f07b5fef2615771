using System;

namespace Lanlavik.PV.Common.RSH
{
    /// <summary>A plot sent to the RSH computation: its harvest year, city, crops of the last three years (reference codes),
    /// soil depth, crop system, organic matter effect, closing date of its advice, undersown crop and previous meadows.</summary>
    public class CynebexQualityRshInputPlot
    {
        public int YearId { get; set; }

        public Guid PlotId { get; set; }

        public string PlotName { get; set; }

        public string CityCode { get; set; }

        public string PreviousCropName { get; set; }

        public string PreviousRNCropCode { get; set; }

        public string PenultimateRNCropCode { get; set; }

        public string RNCropCode { get; set; }

        public string FertiCropCode { get; set; }

        public decimal? SoilDepth { get; set; }

        public string CropSystemCode { get; set; }

        public decimal PrevOrgMatterIntakeEffect { get; set; }

        public DateTime? ClosingDate { get; set; }

        public DateTime? UndersownCropSowingDate { get; set; }

        public string UndersownCropGrowthLevelCode { get; set; }

        public DateTime? PenultimateDestructionDate { get; set; }

        public string PenultimatePastureAgeGpCode { get; set; }

        public string PenultimateMeadowFarmingModeCode { get; set; }

        public DateTime? PreviousDestructionDate { get; set; }

        public string PreviousPastureAgeGpCode { get; set; }

        public string PreviousMeadowFarmingModeCode { get; set; }

        public DateTime? PreviousHarvestingDate { get; set; }
    }
}

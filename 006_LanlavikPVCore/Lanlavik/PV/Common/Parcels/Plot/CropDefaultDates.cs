using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The default dates of a crop for a harvest year (the plot rule estimates a plot's crop dates from them).</summary>
    public class CropDefaultDates
    {
        /// <summary>Start of the harvest year's window (01/07 of the year before).</summary>
        public DateTime HarvestYearStartDate { get; set; }

        /// <summary>End of the harvest year's window (31/12 of the year).</summary>
        public DateTime HarvestYearEndDate { get; set; }

        public DateTime SowingDate { get; set; }

        public DateTime HarvestingDate { get; set; }

        public DateTime PerennialCropDestructionDate { get; set; }

        /// <summary>Months between an estimated sowing and the next crop's start.</summary>
        public int MonthsDifference { get; set; }

        /// <summary>Days between an estimated date and the next crop's start.</summary>
        public int DaysDifference { get; set; }

        public DateTime MinDate { get; set; }

        public DateTime MaxDate { get; set; }
    }
}

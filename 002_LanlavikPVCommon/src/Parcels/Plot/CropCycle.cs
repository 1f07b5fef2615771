using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The crop cycle of a plot: its estimated start (computed from the crops before it on the same land), and its recorded start and end.</summary>
    public class CropCycle
    {
        public DateTime EstimatedStartDate { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public CropCycle Clone()
        {
            return (CropCycle)MemberwiseClone();
        }

        public void CopyTo(CropCycle target)
        {
            target.EstimatedStartDate = EstimatedStartDate;
            target.StartDate = StartDate;
            target.EndDate = EndDate;
        }

        /// <summary>True when both are null, or both have the same dates.</summary>
        public static bool AreEquals(CropCycle x, CropCycle y)
        {
            if (x == null || y == null)
                return x == null && y == null;
            return x.EstimatedStartDate == y.EstimatedStartDate && x.StartDate == y.StartDate && x.EndDate == y.EndDate;
        }

        /// <summary>The start the cycle actually has: its recorded start, else the estimated one.</summary>
        public DateTime ActualStartDate => StartDate ?? EstimatedStartDate;
    }
}

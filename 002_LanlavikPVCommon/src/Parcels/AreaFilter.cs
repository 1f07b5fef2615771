namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>Bounds of an area filter; a negative bound leaves that side open.</summary>
    public class AreaFilter
    {
        /// <summary>Lowest area kept; negative for no lowest bound.</summary>
        public decimal Min { get; set; }

        /// <summary>Highest area kept; negative for no highest bound.</summary>
        public decimal Max { get; set; }

        public AreaFilter()
        {
            Min = -1;
            Max = -1;
        }

        /// <summary>Clears both bounds (no area filter).</summary>
        public void Reset()
        {
            Min = -1;
            Max = -1;
        }

        /// <summary>True when neither bound is set.</summary>
        public bool IsEmpty
        {
            get { return Min < 0 && Max < 0; }
        }
    }
}

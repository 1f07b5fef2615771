using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Rights a plot selection screen gives its harvest year, harvesting date and farm columns and filters,
    /// in place of the user's (null: the user's own).</summary>
    public class LookupPlotModalRightType
    {
        public RightType HarvestYearColumnOverrideRightType { get; set; }

        public RightType HarvestingDateColumnOverrideRightType { get; set; }

        public RightType? FarmColumnOverrideRightType { get; set; }

        public RightType HarvestYearFilterOverrideRightType { get; set; }

        public RightType? FarmFilterOverrideRightType { get; set; }
    }
}

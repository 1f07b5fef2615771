using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>Filter of the islets.</summary>
    public class IsletFilter : FilterBase
    {
        public AreaFilter Area { get; set; }

        public List<string> CityIds { get; set; }

        public PVIsletKinds PVIsletKinds { get; set; }

        /// <summary>Either by default: callers setting only ids expect every islet.</summary>
        public GeometryFilter GeometryFilter { get; set; } = GeometryFilter.Dont_Care;

        /// <summary>The islets of these ids, of every kind.</summary>
        public static IsletFilter CreateFromIds(IEnumerable<Guid> ids)
        {
            return new IsletFilter { Ids = new HashSet<Guid>(ids) };
        }

        /// <summary>The islets of these kinds of the farms in a harvest year.</summary>
        public static IsletFilter CreateFromFarmsHarvestYear(IEnumerable<Guid> farmIds, Guid harvestYearId, PVIsletKinds kinds)
        {
            return new IsletFilter
            {
                DefaultFilterSettings = new Settings.DefaultFilterSettings { FarmIds = farmIds.ToList(), HarvestYearId = harvestYearId },
                PVIsletKinds = kinds
            };
        }

        /// <summary>True when no criterion of the business filter is set: no city, no islet kind and no area bound.</summary>
        public bool IsEmpty()
        {
            return IsEmptyExceptKinds() && PVIsletKinds == PVIsletKinds.None;
        }

        /// <summary>True when the filter of the ALRARIX islets sets no criterion: its kind is the ALRARIX one it starts and
        /// is cleared with, and it has no city and no area bound.</summary>
        public bool IsEmptyALRARIX()
        {
            return IsEmptyExceptKinds() && (PVIsletKinds == PVIsletKinds.None || PVIsletKinds == PVIsletKinds.Alrarix);
        }

        private bool IsEmptyExceptKinds()
        {
            return (CityIds == null || CityIds.Count == 0) && (Area == null || Area.IsEmpty);
        }
    }
}

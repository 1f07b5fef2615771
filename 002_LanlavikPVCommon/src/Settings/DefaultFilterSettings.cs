using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The default filter of the user: harvest year, farms, farm groups and companies.</summary>
    public class DefaultFilterSettings : SettingsBase
    {
        /// <summary>Third of a user's row; empty for the domain row.</summary>
        public Guid ThirdId { get; set; }

        /// <summary>Whether the default filter is shown when the application starts.</summary>
        public bool IsShowOnLoad { get; set; }

        /// <summary>Whether the settings are saved again each time the filter changes.</summary>
        public bool IsSettingsAlwaysUpdated { get; set; }

        /// <summary>The screen the application opens on.</summary>
        public StartingScreen StartingScreen { get; set; }

        /// <summary>Id of the harvest year; Guid.Empty for none.</summary>
        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmIds { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public List<Guid> CompanyIds { get; set; }

        /// <summary>Customer id given to the farms of an organism's clients that use the mobile application only, with the advice tool.</summary>
        public string MobileOnlyOADCustomerId { get; set; }

        /// <summary>Customer id given to the farms of an organism's clients that use the mobile application only.</summary>
        public string MobileOnlyCustomerId { get; set; }

        public bool HaveFarms
        {
            get { return FarmIds != null && FarmIds.Count > 0; }
        }

        /// <summary>Only the items visible in the lists are shown.</summary>
        public bool DisplayOnlyVisibleInList { get; set; }

        /// <summary>Farm groups are selected (the prints then filter on them).</summary>
        public bool HaveFarmGroups
        {
            get { return FarmGroupIds != null && FarmGroupIds.Count > 0; }
        }

        /// <summary>A copy of the filter, with lists of its own (a filter built from it changes them freely).</summary>
        public DefaultFilterSettings Clone()
        {
            DefaultFilterSettings clone = (DefaultFilterSettings)MemberwiseClone();
            clone.FarmIds = FarmIds?.ToList();
            clone.FarmGroupIds = FarmGroupIds?.ToList();
            clone.CompanyIds = CompanyIds?.ToList();
            return clone;
        }

        /// <summary>True when both filters keep the same data: the same harvest year and the same farms, farm groups and
        /// companies (in any order; a null list is an empty one). Two nulls are equal, a null and a filter are not.</summary>
        public static bool AreEquals(DefaultFilterSettings first, DefaultFilterSettings second)
        {
            if (ReferenceEquals(first, second)) return true;
            if (first == null || second == null) return false;
            return first.HarvestYearId == second.HarvestYearId
                && SameIds(first.FarmIds, second.FarmIds)
                && SameIds(first.FarmGroupIds, second.FarmGroupIds)
                && SameIds(first.CompanyIds, second.CompanyIds);
        }

        private static bool SameIds(List<Guid> first, List<Guid> second)
        {
            return new HashSet<Guid>(first ?? new List<Guid>()).SetEquals(second ?? new List<Guid>());
        }
    }
}

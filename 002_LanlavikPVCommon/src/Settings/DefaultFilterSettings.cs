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

        /// <summary>Only the farms of the farm groups chosen are offered; null when not said.</summary>
        public bool? DisplayOnlyFarmsOfFarmGroups { get; set; }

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

        /// <summary>Exactly one farm group is selected.</summary>
        public bool HaveOnlyOneFarmGroup
        {
            get { return FarmGroupIds != null && FarmGroupIds.Count == 1; }
        }

        /// <summary>The farm of the filter when exactly one is chosen; Guid.Empty otherwise.</summary>
        public Guid GetDefaultFarmId()
        {
            return DefaultFilterSettingsHelper.GetDefaultFarmId(this);
        }

        /// <summary>Makes the farm the only one of the filter (nothing done for an empty id).</summary>
        public void SetDefaultFarmId(Guid farmId)
        {
            if (farmId != Guid.Empty)
            {
                FarmIds = new List<Guid> { farmId };
            }
        }

        /// <summary>Takes the values of another filter (lists of its own); nothing done from no filter.</summary>
        public void Copy(DefaultFilterSettings source)
        {
            if (source == null)
            {
                return;
            }

            ThirdId = source.ThirdId;
            IsShowOnLoad = source.IsShowOnLoad;
            IsSettingsAlwaysUpdated = source.IsSettingsAlwaysUpdated;
            StartingScreen = source.StartingScreen;
            HarvestYearId = source.HarvestYearId;
            FarmIds = source.FarmIds?.ToList();
            FarmGroupIds = source.FarmGroupIds?.ToList();
            CompanyIds = source.CompanyIds?.ToList();
            MobileOnlyOADCustomerId = source.MobileOnlyOADCustomerId;
            MobileOnlyCustomerId = source.MobileOnlyCustomerId;
            DisplayOnlyVisibleInList = source.DisplayOnlyVisibleInList;
            DisplayOnlyFarmsOfFarmGroups = source.DisplayOnlyFarmsOfFarmGroups;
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

namespace Lanlavik.PV.Core.Location
{
    using System.Collections.Generic;
    using Lanlavik.Progiciel.Data.PostalAddress;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Lookups;

    /// <summary>
    /// The lookup of the level-1 regions of a country (the city screen's region), loaded through the location data
    /// provider as the level-2 regions are.
    /// </summary>
    public class LookupRegionLevel1Module : UICustomLookupModule<LookupRegionLevel1Module, RegionLevel1, string, LocationFilter>
    {
        /// <summary>The level-1 region of a code.</summary>
        protected override RegionLevel1 KeyToEntity(string key)
        {
            var entity = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetRegionLevel1(new LocationFilter { RegionLevel1Code = key }, out var bRes);
            this.CheckBusinessResult(bRes);
            return entity;
        }

        /// <summary>The level-1 regions of the lookup's filter (its country).</summary>
        protected override IEnumerable<RegionLevel1> LoadEntities()
        {
            var results = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetRegionsLevel1(this.Params.Entity, this.FilterParams, out var bResult);
            this.CheckBusinessResult(bResult);
            return results;
        }

        /// <summary>The text shown for a region: its name.</summary>
        protected override string ViewToText(EntityViewBase<RegionLevel1> view)
        {
            return view.Entity.Name;
        }
    }
}

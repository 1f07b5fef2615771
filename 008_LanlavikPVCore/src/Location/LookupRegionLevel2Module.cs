/*
 * Supplies a lookup over level-2 regions keyed by their code. KeyToEntity resolves one code
 * through the location data provider, and LoadEntities fetches the list for the current entity and
 * filter, then removes codes a LookupRegionLevel2Filter marks as already used.
 */
namespace Lanlavik.PV.Core.Location
{
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Common.Location;
    using Lanlavik.Progiciel.Data.PostalAddress;
    using Lanlavik.Windows.Lookups;

    public class LookupRegionLevel2Module : UICustomLookupModule<LookupRegionLevel2Module, RegionLevel2, RegionLevel2View, string, LocationFilter>
    {
        /// <see cref="UICustomLookupModule{UICustomLookupModuleType,TEntityData,TEntityView,TKey,TFilter}" />
        protected override RegionLevel2 KeyToEntity(string key)
        {
            var entity = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetRegionLevel2(new LocationFilter { RegionLevel2Code = key }, out var bRes);
            // The entity is returned whatever this check yields.
            this.CheckBusinessResult(bRes);
            return entity;
        }

        /// <see cref="UICustomLookupModule{UICustomLookupModuleType,TEntityData,TEntityView,TKey,TFilter}" />
        protected override IEnumerable<RegionLevel2> LoadEntities()
        {
            var results = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetRegionsLevel2(this.Params.Entity, this.FilterParams, out var bResult);
            // When the check fails, the provider's list is returned without the already-used
            // removal.
            if (this.CheckBusinessResult(bResult))
            {
                if (this.Params.Entity.CustomFilter is LookupRegionLevel2Filter filter)
                {
                    foreach (var regionLevel2Code in filter.RegionLevel2CodesAlreadyUsed)
                    {
                        // Null entries are skipped: for used codes ["A", null], only items coded
                        // "A" are removed.
                        if (regionLevel2Code != null)
                        {
                            // RemoveAll drops every item with this code, so a repeated used code
                            // removes nothing more.
                            results.RemoveAll(item => item.Code == regionLevel2Code);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// La rgl est affichée dans la HelpZone
        /// </summary>
        protected override string ViewToText(global::Lanlavik.PV.Core.Location.RegionLevel2View view)
        {
            // The text shown is the entity's name, not its code.
            return view.Entity.Name;
        }
    }
}

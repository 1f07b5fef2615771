using System.Collections.Generic;
using Lanlavik.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Target;

namespace Lanlavik.PV.Core.List.Target
{
    /// <summary>
    /// Liste des cibles
    /// </summary>
    public class LookupTargetReferentialModule : PV.Common.Lookup.LookupValueModule<LookupTargetReferentialModule, string, LookupTargetFilter>
    {
        /// <summary>
        /// Gets the entities to display.
        /// </summary>
        /// <returns>List of entities retrieved</returns>
        protected override IEnumerable<string> LoadData()
        {
                // return data
                Lanlavik.Data.BusinessResult businessResult;
                // Only the names are returned, filtered by the same parameter entity that the
                // lookup module uses.
                return GetValuesOf(this.InstanceFor(LookupTargetDataProvider.Description)
                                  .GetEntities(this.Params.Entity, out businessResult),
                                   (target) => target.Name);
        }
    }
}

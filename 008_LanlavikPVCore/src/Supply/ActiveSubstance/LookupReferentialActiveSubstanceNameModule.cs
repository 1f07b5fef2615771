/*
 * Fills a value lookup with the names of active substances that the provider returns for the
 * current filter.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// Module for the ActiveSubstance referential lookup
    /// </summary>
    public class LookupReferentialActiveSubstanceNameModule : LookupValueModule<LookupReferentialActiveSubstanceNameModule, string, LookupActiveSubstanceFilter>
    {
        protected override IEnumerable<string> LoadData()
        {
            BusinessResult<IEnumerable<LookupActiveSubstance>> result = null; ;

            result = InstanceFor<LookupActiveSubstanceDataProvider>().GetEntities(Params.Entity);
            // Violations are handed to CheckBusinessResult first, so this method itself returns
            // names only from a successful result.
            CheckBusinessResult(result);
            if (result.IsSuccess)
            {
                return GetValuesOf(result.Value, activeSubstance => activeSubstance.Name);
            }
            // An unsuccessful result gives an empty list, never null.
            return new List<string>();
        }
    }
}

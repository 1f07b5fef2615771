using System.Collections;
using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module de saisie rapide des options Abelio
    /// </summary>
    public class LookupAbelioOptionModule : EnumLookupModule<LookupAbelioOptionModule, AbelioOptions, LookupParamsEmpty>
    {
        /// <summary>
        /// Get the <see cref="AbelioOptions"/> values
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<AbelioOptions> LoadValues()
        {
             // Only these two options are offered in the lookup, whatever other values the enum
             // may define.
             return new List<AbelioOptions> { AbelioOptions.Expertise, AbelioOptions.SupplyPlanning };
        }
    }
    
}

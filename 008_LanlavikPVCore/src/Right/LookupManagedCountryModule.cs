/*
 * Supplies the fixed set of ManagedCountry values for an enum lookup that takes no parameters.
 */
using System.Collections.Generic;

using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;  

namespace Lanlavik.PV.Core.Right
{
    public class LookupManagedCountryModule : 
        EnumLookupModule
        <
            LookupManagedCountryModule, ManagedCountry, LookupParamsEmpty
        >
    {
        protected override IEnumerable<ManagedCountry> LoadValues()
        {
            // Eleven countries are offered, in the order written here, and a new list is built on
            // each call. A ManagedCountry value left out of this array cannot be picked in the
            // lookup.
            return new List<ManagedCountry>(
                new ManagedCountry[]
                {
                    ManagedCountry.Belgium, 
                    ManagedCountry.Denmark, 
                    ManagedCountry.Spain, 
                    ManagedCountry.Finland, 
                    ManagedCountry.France, 
                    ManagedCountry.Germany, 
                    ManagedCountry.Ireland, 
                    ManagedCountry.Italy, 
                    ManagedCountry.Netherlands, 
                    ManagedCountry.Poland, 
                    ManagedCountry.UnitedKingdom 
                }
            );
        }
    }
}

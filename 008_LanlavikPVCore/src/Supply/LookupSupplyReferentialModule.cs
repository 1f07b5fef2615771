/*
 * Supplies string values for a supply lookup: when no keys are selected on the filter entity, it
 * fetches matching supplies from the data provider and returns their names; otherwise it returns
 * an empty list.
 */
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Represents a lookup module on classification and activity of supplies
    /// </summary>
    public class LookupSupplyReferentialModule : LookupValueModule<LookupSupplyReferentialModule, string, LookupSupplyFilter>
    {
        #region Methods

        protected override IEnumerable<string> LoadData()
        {
            // A null key list counts the same as an empty one.
            if (this.Params.Entity.SelectedKeys == null ||
                this.Params.Entity.SelectedKeys.Count == 0)
            {
                var result = this.InstanceFor<LookupSupplyDataProvider>().GetEntities(this.Params.Entity, out var businessResult);
                if (result != null)
                {
                    return GetValuesOf(result, supply => 
                    {
                        return supply.Name;
                    });
                }
                else 
                {
                    // A null provider result gives an empty list rather than null.
                    return new List<string>();
                }
            }
            else 
            {
                return new List<string>();  
            }
        }

        #endregion
    }
}

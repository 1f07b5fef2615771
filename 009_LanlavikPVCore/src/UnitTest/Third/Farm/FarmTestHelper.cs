/*
 * Test helpers that pick a random farm or farm group through the inherited lookup picker and
 * return only the chosen item's Id. The picker is called with the lookup names "LookupFarm" and
 * "LookupFarmGroup".
 */
#region

using System;

using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Data;

#endregion

using PropertyDescription = Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.UnitTest.Third.Farm
{
    public class FarmTestHelper : ThirdTestHelper
    {
        #region Methods

        public static Guid GetRandomFarmId(PropertyDescription.InputPropertyDescriptor selectionProperty,
                                           object selectionPropertySource, IObjectProvider provider)
        {
            LookupFarm randomItem = GetRandomLookupItem<LookupFarm>("LookupFarm", selectionProperty,
                                                                    selectionPropertySource, provider);
            if (randomItem != null)
            {
                return randomItem.Id;
            }

            // When the lookup yields no item, Guid.Empty is returned instead of null. Callers must
            // compare against Guid.Empty to detect an empty lookup.
            return Guid.Empty;
        }


        /// <summary>
        /// The parameter order differs from GetRandomFarmId: provider comes first here, then the
        /// selection property and its source.
        /// </summary>
        public static Guid GetRandomFarmGroupId(
            IObjectProvider provider, PropertyDescription.InputPropertyDescriptor selectionProperty,
            object selectionPropertySource)
        {
            LookupFarmGroup randomItem = GetRandomLookupItem<LookupFarmGroup>(
                "LookupFarmGroup", selectionProperty, selectionPropertySource, provider);
            if (randomItem != null)
            {
                return randomItem.Id;
            }

            return Guid.Empty;
        }

        #endregion Methods
    }
}

/*
 * Lookup module that lists operation cost kinds and shows each one by its Name, taking entities
 * from LookupOperationCostKindDataProvider under its ContextDescription.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Economic.OtherCreditCost;

namespace Lanlavik.PV.Core.Economic.Operation
{
    public class LookupOperationCostKindModule : UICustomLookupModule<LookupOperationCostKindModule, LookupOperationCostKind, Guid, LookupOperationCostKindFilter>
    {
        protected override LookupOperationCostKind KeyToEntity(Guid key)
        {
            // Resolves a key through the provider registered under ContextDescription, the same
            // description the list load uses.
            return InstanceFor<LookupOperationCostKindDataProvider>(LookupOperationCostKindDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Load table into cache
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<LookupOperationCostKind> LoadEntities()
        {
            BusinessResult result;
            // Params.Entity is passed as the filter, although the provider's LoadEntities does not
            // read it; the items are returned even when CheckBusinessResult reports a failure.
            var items = InstanceFor<LookupOperationCostKindDataProvider>(LookupOperationCostKindDataProvider.ContextDescription).GetEntities(Params.Entity, out result);
            CheckBusinessResult(result);
            return items;
        }

        protected override string ViewToText(EntityViewBase<LookupOperationCostKind> view)
        {
            return view.Entity.Name;
        }
    }
}

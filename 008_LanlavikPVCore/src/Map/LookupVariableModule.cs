/*
 * Lookup module for variables: entities come from the context-scoped LookupVariableDataProvider,
 * filtered by the module's Params.Entity, and each variable appears as its Name.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map
{

    public class LookupVariableModule : UICustomLookupModule<LookupVariableModule, LookupVariable, Guid, LookupVariableFilter>
    {
        #region Methods
        protected override string ViewToText(Windows.Data.EntityViewBase<LookupVariable> view)
        {
            return view.Entity.Name;
        }

        protected override LookupVariable KeyToEntity(Guid key)
        {
            // Fetches the provider through the same context description that LoadEntities uses, so
            // the key is turned into an entity by the provider described for this context.
            var dataProvider = InstanceFor<LookupVariableDataProvider>(LookupVariableDataProvider.ContextDescription);
            return dataProvider.GetEntity(key);
        }

        protected override IEnumerable<LookupVariable> LoadEntities()
        {
            var dataProvider = InstanceFor<LookupVariableDataProvider>(LookupVariableDataProvider.ContextDescription);
            // Params.Entity acts as the filter, so ids in its VariableIds are left out of the
            // lookup list.
            var entities = dataProvider.GetEntities(Params.Entity, out var businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return entities;
        }

        #endregion Methods

    }
}

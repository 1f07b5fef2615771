/*
 * Lookup module for EDI species qualifiers. It loads entries, resolves keys and filters through
 * LookupEDISpeciesQualifierDataProvider, displays each entry by Name and raises service violations
 * as exceptions.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupEDISpeciesQualifierModule :
        UICustomLookupModule<LookupEDISpeciesQualifierModule, LookupEDISpeciesQualifier, string, LookupEDISpeciesQualifierFilter>
    {
        protected override string ViewToText(EntityViewBase<LookupEDISpeciesQualifier> view)
            => view.Entity.Name;

        protected override IEnumerable<LookupEDISpeciesQualifier> LoadEntities()
        {
            Data.BusinessResult businessResult;
            // Params.Entity, the lookup's current filter, is the query sent to the provider.
            var values = InstanceFor<LookupEDISpeciesQualifierDataProvider>(LookupEDISpeciesQualifierDataProvider.ContextDescription)
                .GetEntities(Params.Entity, out businessResult);

            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }

            return values;
        }

        protected override LookupEDISpeciesQualifier KeyToEntity(string key)
        {
            // Resolves a selected string key back to its entity through the same provider
            // description.
            return InstanceFor<LookupEDISpeciesQualifierDataProvider>(LookupEDISpeciesQualifierDataProvider.ContextDescription).GetEntity(key);
        }


        protected override IEnumerable<EntityViewBase<LookupEDISpeciesQualifier>> Filter(Data.Query.QueryFilterParams param, Data.Query.QueryFilterOptions options, out string autocompletion)
        {
            // Errors are shown only once the typed criteria reach the minimum length. With
            // FilterValueMinLength 3, "ab" gives false and "abc" gives true.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
            return base.Filter(param, options, out autocompletion);
        }
    }
}

/*
 * Backs a company lookup control by taking entity lists, single-key lookups and display text from
 * the application-scoped LookupCompanyDataProvider. The module's filter entity is used as the load
 * parameters. Error messages during filtering are requested only once the typed criteria reach the
 * filter's minimum length.
 */
using System;
using System.Collections.Generic;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Data.Query;
using Lanlavik.Data;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Third.Company
{
    public class LookupCompanyModule : LookupModuleBase<
        LookupCompanyModule,
        LookupCompany,
        EntityViewBase<LookupCompany>,
        System.Guid,
        LookupCompanyFilter,
        EntityViewBase<LookupCompanyFilter>>
    {
        protected override IEnumerable<LookupCompany> LoadEntities()
        {
            BusinessResult businessResult;
            IEnumerable<LookupCompany> result = InstanceFor<LookupCompanyDataProvider>(LookupCompanyDataProvider.ApplicationDescription).GetEntities(this.Params.Entity, out businessResult);
            // The business result is checked before the list is returned to the lookup.
            ThrowBusinessResult(businessResult);

            return result;
        }

        protected override LookupCompany KeyToEntity(Guid key)
        {
            return InstanceFor<LookupCompanyDataProvider>(LookupCompanyDataProvider.ApplicationDescription).GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupCompany> view)
        {
            // The lookup shows the company name as its display text.
            return view.Entity.Name;
        }

        protected override IEnumerable<EntityViewBase<LookupCompany>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // For example, with a minimum length of 3, the criteria "ab" turn error messages off
            // and "abc" turns them on.
            options.WithErrorMessage = param.Criteria.ToString().Length >= this.Params.Entity.FilterValueMinLength;
            return base.Filter(param, options, out autocompletion);
        }
    }
}

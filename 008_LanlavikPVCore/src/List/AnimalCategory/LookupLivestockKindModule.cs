/*
 * Backs a livestock kind lookup with the context-scoped data provider. Entity loading passes the
 * current filter from Params.Entity and throws when the result has violations. Key resolution uses
 * the same provider, and items display by Name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Windows;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Petit lookup générique pour les espèces animales
    /// </summary>
    public class LookupLivestockKindModule : UICustomLookupModule<LookupLivestockKindModule, LookupLivestockKind, Int32, LookupLivestockKindFilter>
    {
        #region Surcharge UICustomLookupModule

        protected override IEnumerable<LookupLivestockKind> LoadEntities()
        {
            BusinessResult businessResult;
            // Both loading and key resolution go through the provider instance registered for the
            // context.
            var values = InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            //si la liste est en erreur on la lève
            if (businessResult.HasViolations())
                ThrowBusinessResult(businessResult);

            return values;
        }
        protected override string ViewToText(EntityViewBase<LookupLivestockKind> view)
        {
            return view.Entity.Name;
        }

        protected override LookupLivestockKind KeyToEntity(Int32 key)
        {
            var dp = InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription);

            return dp.GetEntity(key);
        }

        protected override IEnumerable<EntityViewBase<LookupLivestockKind>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // An error message is shown only once the criteria text reaches the filter's minimum
            // length. With a minimum of 3, "ab" shows no error and "abc" does.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
            return base.Filter(param, options, out autocompletion);
        }
        #endregion
    }
}

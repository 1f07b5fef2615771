/*
 * Backs a treatment kind lookup. Entities are loaded through the service-scoped treatment kind
 * data provider using the lookup's current filter, single keys are resolved through the same
 * provider, and each item is shown by its name. Business violations raised while loading go to the
 * UI instead of a list being returned.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Supply
{
    public class LookupTreatmentKindModule : UICustomLookupModule<LookupTreatmentKindModule, LookupTreatmentKind, Guid?, LookupTreatmentKindFilter>
    {
        public static readonly CacheDescription<Guid?, LookupTreatmentKind> LookupTreatmentKindCacheDescription = new CacheDescription<Guid?, LookupTreatmentKind>(Lanlavik.ComponentModel.ObjectScope.Service);

        protected override LookupTreatmentKind KeyToEntity(Guid? key)
        {
            // The key must have a value, because reading Value on a null Guid? throws
            // InvalidOperationException.
            return InstanceFor<LookupTreatmentKindDataProvider>(LookupTreatmentKindDataProvider.ContextDescription).GetEntity(key.Value);
        }

        protected override string ViewToText(EntityViewBase<LookupTreatmentKind> view)
        {
            return view.Entity.Name;
        }
        protected override IEnumerable<LookupTreatmentKind> LoadEntities()
        {
            BusinessResult businessResult;
            IEnumerable<LookupTreatmentKind> treatmentKinds = InstanceFor<LookupTreatmentKindDataProvider>(LookupTreatmentKindDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            // Violations stop the load here, so the lookup never receives the entities loaded
            // alongside an error.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
            return treatmentKinds;
        }
    }
}

/*
 * Turns effluent treatments into a lookup whose keys are short values, showing each entity by its
 * Name. KeyToEntity and LoadEntities both go through LookupEffluentTreatmentDataProvider.
 * LoadEntities hands over the lookup's parameter entity as the filter, so the provider's
 * registered comparison decides whether that filter matches an earlier query.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action.Cuaderno;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Lookups;
    
    /// <summary>
    /// The Lookup named "LookupEffluentTreatment" connected to the entity class <see cref="LookupEffluentTreatment"/>. The dataprovider rely on the <see cref="LookupEffluentTreatmentFilter"/> entity class.
    /// </summary>
    public sealed class LookupEffluentTreatmentModule : UICustomLookupModule<LookupEffluentTreatmentModule, LookupEffluentTreatment, short, LookupEffluentTreatmentFilter>
    {
        protected override LookupEffluentTreatment KeyToEntity(short key)
        {
            return this.InstanceFor<LookupEffluentTreatmentDataProvider>().GetEntity(key);
        }
        
        protected override string ViewToText(EntityViewBase<LookupEffluentTreatment> view)
        {
            return view.Entity.Name;
        }
        
        protected override IEnumerable<LookupEffluentTreatment> LoadEntities()
        {
            BusinessResult result;
            IEnumerable<LookupEffluentTreatment> values = this.InstanceFor<LookupEffluentTreatmentDataProvider>().GetEntities(this.Params.Entity, out result);
            // The business result from the provider goes to CheckBusinessResult before the values
            // are handed back.
            this.CheckBusinessResult(result);
            return values;
        }
    }
}

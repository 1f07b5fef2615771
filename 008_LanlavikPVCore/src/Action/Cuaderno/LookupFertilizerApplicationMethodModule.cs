/*
 * Exposes fertilizer application methods as a lookup whose keys are short values. Both KeyToEntity
 * and LoadEntities go through LookupFertilizerApplicationMethodDataProvider, and ViewToText shows
 * each method by its Name.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action.Cuaderno;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Lookups;
    
    /// <summary>
    /// The Lookup named "LookupFertilizerApplicationMethod" connected to the entity class <see cref="LookupFertilizerApplicationMethod"/>. 
    /// The dataprovider rely on the <see cref="LookupFertilizerApplicationMethodFilter"/> entity class.
    /// </summary>
    public sealed class LookupFertilizerApplicationMethodModule : UICustomLookupModule<LookupFertilizerApplicationMethodModule, LookupFertilizerApplicationMethod, short, LookupFertilizerApplicationMethodFilter>
    {
        protected override LookupFertilizerApplicationMethod KeyToEntity(short key)
        {
            // A key is resolved through the provider's GetEntity instead of a service call of this
            // module's own.
            return this.InstanceFor<LookupFertilizerApplicationMethodDataProvider>().GetEntity(key);
        }
        
        protected override string ViewToText(EntityViewBase<LookupFertilizerApplicationMethod> view)
        {
            return view.Entity.Name;
        }
        
        protected override IEnumerable<LookupFertilizerApplicationMethod> LoadEntities()
        {
            BusinessResult result;
            // Params.Entity is the filter of this lookup. It is handed to GetEntities, and the
            // business result is checked before the values are returned.
            IEnumerable<LookupFertilizerApplicationMethod> values = this.InstanceFor<LookupFertilizerApplicationMethodDataProvider>().GetEntities(this.Params.Entity, out result);
            this.CheckBusinessResult(result);
            return values;
        }
    }
}

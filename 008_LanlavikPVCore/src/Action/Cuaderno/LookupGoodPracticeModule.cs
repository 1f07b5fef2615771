/*
 * Presents good practices as a lookup that shows each entry by ShortName. Entities are fetched
 * through LookupGoodPracticeDataProvider, using the lookup's parameter entity as the filter. Each
 * entity then gets a localized kind label before the list is returned. The generic arguments name
 * the view types of both the entity and the filter.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
    using System.Collections.Generic;
    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action.Cuaderno;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Lookups;
    
    /// <summary>
    /// The Lookup named "LookupGoodPractice" connected to the entity class <see cref="LookupGoodPractice"/>. 
    /// The dataprovider rely on the <see cref="LookupGoodPracticeFilter"/> entity class.
    /// </summary>
    public sealed class LookupGoodPracticeModule : UICustomLookupModule<LookupGoodPracticeModule, LookupGoodPractice, EntityViewBase<LookupGoodPractice>, short, LookupGoodPracticeFilter, EntityViewBase<LookupGoodPracticeFilter>>
    {
        protected override LookupGoodPractice KeyToEntity(short key)
        {
            return this.InstanceFor<LookupGoodPracticeDataProvider>().GetEntity(key);
        }
        
        protected override string ViewToText(EntityViewBase<LookupGoodPractice> view)
        {
            return view.Entity.ShortName;
        }
        
        protected override IEnumerable<LookupGoodPractice> LoadEntities()
        {
            BusinessResult result;
            // The provider returns the entries already sorted by kind and short name, and the loop
            // below keeps that order.
            IEnumerable<LookupGoodPractice> values = this.InstanceFor<LookupGoodPracticeDataProvider>().GetEntities(this.Params.Entity, out result);
            foreach (LookupGoodPractice goodPractice in values)
            {
                // The label is cleared first. A kind other than fertilizing or irrigation then
                // ends with an empty label instead of whatever value the entity held before.
                goodPractice.GoodPracticeKindLabel = "";
                if (goodPractice.GoodPracticeKind == GoodPracticeKind.GoodPracticeKindFertilizing)
                {
                    // Label text comes from application resources by key, so what is shown depends
                    // on the loaded resource set.
                    goodPractice.GoodPracticeKindLabel = ApplicationResources.Instance.GetString("Core.List.GoodPractice.InputGoodPracticeForm.GoodPracticeKindFertilizing");
                }
                else if (goodPractice.GoodPracticeKind == GoodPracticeKind.GoodPracticeKindIrrigation)
                {
                    goodPractice.GoodPracticeKindLabel = ApplicationResources.Instance.GetString("Core.List.GoodPractice.InputGoodPracticeForm.GoodPracticeKindIrrigation");
                }
            }
            // The business result is checked only after labelling, then the same sequence is
            // returned.
            this.CheckBusinessResult(result);
            return values;
        }
    }
}

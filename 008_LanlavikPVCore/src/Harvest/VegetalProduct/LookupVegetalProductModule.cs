/*
 * Backs a vegetal product lookup control. Single keys are resolved through the data provider, full
 * lists are loaded with the current filter parameters, and each entry is displayed as its name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest.VegetalProduct;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Harvest.VegetalProduct
{
    public sealed class LookupVegetalProductModule : UICustomLookupModule<LookupVegetalProductModule, LookupVegetalProduct, short, LookupVegetalProductFilter>
    {
        /// <summary>
        /// Création : 13/04/2016
        /// </summary>
        protected override LookupVegetalProduct KeyToEntity(short key)
        {
            return InstanceFor<LookupVegetalProductDataProvider>().GetEntity(key);
        }
        /// <summary>
        /// Création : 13/04/2016
        /// </summary>
        protected override IEnumerable<LookupVegetalProduct> LoadEntities()
        {
            BusinessResult bgr;

            // Params.Entity is the filter handed to the provider, so its botanical species id also
            // decides which cached list is reused.
            var values = InstanceFor<LookupVegetalProductDataProvider>().GetEntities(Params.Entity, out bgr);
            CheckBusinessResult(bgr);
            return values;
        }

        /// <summary>
        /// Création : 13/04/2016 
        /// </summary>
        protected override string ViewToText(EntityViewBase<LookupVegetalProduct> view)
        {
            return view.Entity.Name;
        }
    }
}

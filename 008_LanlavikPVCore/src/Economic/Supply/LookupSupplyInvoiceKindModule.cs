using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Lookup type of invoice acquisition form module
    /// </summary>
    public class LookupSupplyInvoiceKindModule : UICustomLookupModule<LookupSupplyInvoiceKindModule, LookupSupplyInvoiceKind, int, LookupSupplyInvoiceKindFilter>
    {
        /// <summary>
        /// Get an entity from its ID.
        /// </summary>
        /// <param name="key">Entity identifier.</param>
        /// <returns></returns>
        protected override LookupSupplyInvoiceKind KeyToEntity(int key)
        {
            // Resolves the key through the module-scoped provider, so it uses the same cache as
            // LoadEntities.
            return InstanceFor<LookupSupplyInvoiceKindDataProvider>(LookupSupplyInvoiceKindDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Load of the items views.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<LookupSupplyInvoiceKind> LoadEntities()
        {
            BusinessResult businessResult;
            // Params.Entity supplies the filter for the load.
            IEnumerable<LookupSupplyInvoiceKind> result = InstanceFor<LookupSupplyInvoiceKindDataProvider>(LookupSupplyInvoiceKindDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            // Called before returning, so errors from the service are checked before the entities
            // are used.
            CheckBusinessResult(businessResult);
            return result;
        }

        /// <summary>
        /// Mapping des lignes en chaines de caractères.
        /// </summary>
        /// <param name="view">Ligne de tableau des types factures</param>
        /// <returns></returns>
        protected override string ViewToText(EntityViewBase<LookupSupplyInvoiceKind> view)
        {
            // The name is the text shown for each invoice kind in the lookup.
            return view.Entity.Name;
        }
    }
}

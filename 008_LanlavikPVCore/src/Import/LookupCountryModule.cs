/*
 * Lookup module for countries. Keys and lists are resolved through the LookupCountryDataProvider
 * instance obtained for its ContextDescription, and each entry is shown by its Name.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Pays.
    /// </summary>
    public class LookupCountryModule : UICustomLookupModule<LookupCountryModule, LookupCountry, int, LookupCountryFilter>
    {
        #region Protected Methods

        /// <inheritdoc />
        protected override LookupCountry KeyToEntity(int key)
        {
            // Single-key resolution goes through the same provider instance as the list load.
            return InstanceFor<LookupCountryDataProvider>(LookupCountryDataProvider.ContextDescription).GetEntity(key);
        }

        /// <inheritdoc/>
        protected override IEnumerable<LookupCountry> LoadEntities()
        {
            // Pays
            BusinessResult businessResult;
            // Params.Entity is the filter given to the provider, which does not pass it on to the
            // service.
            IEnumerable<LookupCountry> entities = InstanceFor<LookupCountryDataProvider>(LookupCountryDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            // The provider's business result is checked before the entities are handed back.
            ThrowBusinessResult(businessResult);
            return entities;
        }

        /// <inheritdoc/>
        protected override string ViewToText(EntityViewBase<LookupCountry> view)
        {
            // Text shown for a selected country.
            return view.Entity.Name;
        }

        #endregion // Protected Methods
    }
}

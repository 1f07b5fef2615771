/*
 * Lookup module for exchange formats. Keys and lists are resolved through the
 * LookupIEFormatDataProvider instance obtained for its ContextDescription, and each entry is
 * displayed by its Extension.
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
    /// Formats des echanges.
    /// </summary>
    public class LookupIEFormatModule : UICustomLookupModule<LookupIEFormatModule, LookupIEFormat, int, LookupIEFormatFilter>
    {
        #region Protected Methods

        /// <inheritdoc />
        protected override LookupIEFormat KeyToEntity(int key)
        {
            // Resolves a format id through the same provider instance that serves the list.
            return InstanceFor<LookupIEFormatDataProvider>(LookupIEFormatDataProvider.ContextDescription).GetEntity(key);
        }

        /// <inheritdoc/>
        protected override IEnumerable<LookupIEFormat> LoadEntities()
        {
            // Formats d'échange
            BusinessResult businessResult;
            // Params.Entity is the filter given to the provider, whose own display rules decide
            // which formats appear in the list.
            IEnumerable<LookupIEFormat> entities = InstanceFor<LookupIEFormatDataProvider>(LookupIEFormatDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            // The provider's business result is checked before the formats are returned.
            ThrowBusinessResult(businessResult);
            return entities;
        }

        /// <inheritdoc/>
        protected override string ViewToText(EntityViewBase<LookupIEFormat> view)
        {
            // Formats are shown by extension rather than by name.
            return view.Entity.Extension;
        }

        #endregion // Protected Methods
    }
}

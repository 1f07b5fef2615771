/*
 * Lookup module for import definitions. Guid keys and lists are resolved through the
 * LookupImportDataProvider instance obtained for its ContextDescription, and each entry is shown
 * by its Name.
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
    /// Imports dans l'application.
    /// </summary>
    public class LookupImportModule : UICustomLookupModule<LookupImportModule, LookupImport, System.Guid, LookupImportFilter>
    {
        #region Protected Methods

        /// <inheritdoc />
        protected override LookupImport KeyToEntity(System.Guid key)
        {
            // Resolves a Guid through the same provider instance used for the list.
            return InstanceFor<LookupImportDataProvider>(LookupImportDataProvider.ContextDescription).GetEntity(key);
        }

        /// <inheritdoc/>
        protected override IEnumerable<LookupImport> LoadEntities()
        {
            // Imports
            BusinessResult businessResult;
            // Params.Entity, including its Extension, becomes the provider's filter, so a set
            // Extension limits the list to matching imports.
            IEnumerable<LookupImport> entities = InstanceFor<LookupImportDataProvider>(LookupImportDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            // The provider's business result is checked before the imports are returned.
            ThrowBusinessResult(businessResult);
            return entities;
        }

        /// <inheritdoc/>
        protected override string ViewToText(EntityViewBase<LookupImport> view)
        {
            // Imports are listed by Name, not by their extension.
            return view.Entity.Name;
        }

        #endregion // Protected Methods
    }
}

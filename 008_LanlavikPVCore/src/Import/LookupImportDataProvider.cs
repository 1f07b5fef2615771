/*
 * Client-scoped data provider for import definitions keyed by Guid. It loads them from
 * ILoadIEService.LoadImport using the caller's filter. For display it can narrow them to those
 * whose extension matches the filter's Extension, ignoring case. LookupImportModule reaches it
 * through ContextDescription.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Import;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Fournisseur de données pour les imports dans l'application.
    /// </summary>
    public class LookupImportDataProvider : DataProviderBase<Guid, LookupImport, LookupImportFilter>
    {
        #region Constructor

        /// <summary> Descriptif du fournisseur de données. </summary>
        public static readonly BusinessDataProviderDescription<LookupImportDataProvider> ContextDescription =
            new BusinessDataProviderDescription<LookupImportDataProvider>(ObjectScope.Client);

        #endregion // Constructor

        #region Protected Methods

        /// <inheritdoc/>
        protected override IEnumerable<LookupImport> LoadEntities(LookupImportFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // The whole filter is forwarded to the service, and its business result goes back
            // through the out parameter.
            return ServiceProviderHelper<ILoadIEService>.Instance.LoadImport(parameters, out businessResult);
        }

        /// <inheritdoc/>
        protected override IEnumerable<LookupImport> GetDisplayableEntities(IEnumerable<LookupImport> values, LookupImportFilter parameters)
        {
            // Si pas de filtre de format, on renvoi tout.
            if (parameters.Extension == null)
            {
                // With no extension filter the incoming sequence is returned as is. An empty
                // string is not null, so it goes through the loop below and, since "." plus any
                // extension is never empty, yields an empty list.
                return values;
            }

            // Sinon filtre par format.
            List<LookupImport> result = new List<LookupImport>();
            foreach (LookupImport lookupIEConfiguration in values)
            {
                // The filter carries the leading dot and the entity does not. A filter of ".CSV"
                // matches an entity Extension of "csv", while a filter of "csv" matches nothing.
                // An entity with a null Extension yields ".", so it matches only the filter ".".
                if (parameters.Extension.Equals("." + lookupIEConfiguration.Extension, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(lookupIEConfiguration);
                }
            }
            return result;
        }

        #endregion // Protected Methods
    }
}

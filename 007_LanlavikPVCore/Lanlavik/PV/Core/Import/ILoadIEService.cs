/*
 * Declares the lookup contract that import/export screens use to fetch formats, imports, exports,
 * associable concepts, custom concepts, concept keys and variables. Every method takes a filter
 * and returns its rows together with a BusinessResult outcome, in most cases wrapped in
 * BusinessResult<T>.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Right;
using Lanlavik.Rights;
using Microsoft.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Contrat du service LoadIEService (the client calls it without a connection: the service opens its own)
    /// </summary>
    public interface ILoadIEService
    {
        BusinessResult<LookupIEFormatCollection> LoadIEFormat(LookupIEFormatFilter filter, ConnectBase connect = null);

        /// <summary>
        /// Here the collection is the return value and the outcome comes back through the out
        /// businessResult, so callers must read that parameter separately instead of unwrapping a
        /// result.
        /// </summary>
        LookupImportCollection LoadImport(LookupImportFilter filter, out BusinessResult businessResult);

        BusinessResult<IEnumerable<LookupExport>> LoadExport(LookupExportFilter filter);

        BusinessResult<IEnumerable<LookupAssociableConcept>> LoadAssociation(LookupAssociableConceptFilter filter);

        BusinessResult<List<LookupConcept>> LoadIECustomConcepts(LookupConceptFilter filter, ConnectBase connect = null);

        BusinessResult<List<LookupConceptKey>> LoadIEConceptKeys(LookupConceptKeyFilter lookupConceptKeyFilter, ConnectBase connect = null);

        /// <summary>
        /// Unlike the other loaders that take a connection, connect has no default value here, so
        /// every call must pass it explicitly; the DefaultFilterSettings argument comes before the
        /// lookup filter.
        /// </summary>
        BusinessResult<List<LookupIEVariable>> LoadIEVariables(DefaultFilterSettings defaultFilterSettings, LookupIEVariableFilter lookupIEVariableFilter, ConnectBase connect);
    }
}

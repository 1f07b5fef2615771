/*
 * Reads import/export lookup data from the PV SQL schema: file formats, import and export
 * definitions, associable and customisable concepts, concept keys and IE variables. Each public
 * method builds its SQL text from fixed fragments plus resource-name expressions supplied by
 * SqlQueryService, binds current-domain and/or Lanlavik-domain ids, reads rows into lookup objects
 * and reports errors through a BusinessResult. Most methods run inside a DataAccessSession, which
 * can share a caller's connection and is completed only on success. LoadImport and LoadExport
 * instead open their own connection inside a RequiresNew TransactionScope and filter their rows
 * through RightRuleService. LoadIEVariables delegates query selection to
 * LoadIEVariableQueryBuilder and row mapping to UpdateLookupVariable, then authorises each
 * variable through IEDalService.
 */
namespace Lanlavik.PV.Core.Import
{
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

    /// <summary>
    /// Load import and IE service management
    /// </summary>
    public class LoadIEService : ServiceModel.ServiceBase, ILoadIEService
    {
        /// <summary>
        /// Loads the IE formats according to the given filter.
        /// </summary>
        /// <param name="filter">A set of filters containing all conditions to filter an IE format collection.</param>
        /// <param name="connect">Allows to share the transaction when called by a class</param>
        /// <returns>Returns a list of IE Formats (Business Result)</returns>
        /// <seealso cref="IIELoadService.LoadIEFormat"/>
        /// <contract>
        /// <para>If loadingLevel is BusinessObject, a id must be given </para>
        /// <para>At the end, IepvFormat are loaded</para>
        /// </contract>
        public BusinessResult<LookupIEFormatCollection> LoadIEFormat(LookupIEFormatFilter filter, ConnectBase connect)
        {
            // Contract
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Stays null until the reader is opened, and it reaches the result only when
            // businessResult reports success.
            LookupIEFormatCollection lookupIEFormatCollection = null;
            LookupIEFormat lookupIEFormat;
            string query;

            // Business result containing lookup
            BusinessResult<LookupIEFormatCollection> businessResult = new BusinessResult<LookupIEFormatCollection>();

            // Query
            query = @"SELECT PV.IEFormat.Id as Id, PV.IEFormat.IsSpecific as IsSpecific, PV.IEFormat.Extension as Extension, " + SqlQueryService.GetResourceString("PV.IEFormat.NameResourceId", "Name ")
                    + @"FROM PV.IEFormat ";

            // Requested ids take priority over the loading level. With no ids and a level other
            // than Application, nothing is appended after "FROM PV.IEFormat ", so every IEFormat
            // row is read whatever its domain.
            if (filter.IdsToLoad != null && filter.IdsToLoad.Any())
            {
                // The trailing space after the FROM clause lets this WHERE follow it directly;
                // @IdsToLoad is an int table-valued parameter bound below under the same
                // condition.
                query += @"WHERE (PV.IEFormat.DomainId = @DomainId OR PV.IEFormat.DomainId = @LanlavikDomainId)
									AND PV.IEFormat.Id IN (SELECT Id FROM @IdsToLoad)";
            }
            else if (filter.LoadingLevel == LoadingLevel.Application)
            {
                // LIKE 'Export%' is a prefix match, so formats whose converter assembly name
                // starts with "Export" are left out of the Application-level list.
                query += @"INNER JOIN PV.IEConverter ON PV.IEFormat.IEConverterId = PV.IEConverter.Id
									WHERE PV.IEConverter.AssemblyName NOT LIKE 'Export%'
									AND (PV.IEFormat.DomainId = @DomainId OR PV.IEFormat.DomainId = @LanlavikDomainId) ";
            }

            // The session wraps the caller's connect, so the read joins the caller's work; SQL
            // errors are reported through SqlDataExceptionHandler into businessResult.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // Parameters are cleared first, and the table parameter is added under the
                    // same test as the query branch, so @IdsToLoad exists exactly when the SQL
                    // references it.
                    command.ClearParams();
                    if (filter.IdsToLoad != null && filter.IdsToLoad.Any())
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IdsToLoad", filter.IdsToLoad));
                    }

                    // Both domain ids are set unconditionally; in the branch without a WHERE
                    // clause the query does not reference them.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult readerResult = command.ExecuteReader())
                    {
                        lookupIEFormatCollection = new LookupIEFormatCollection();

                        while (readerResult.Read())
                        {
                            lookupIEFormat = new LookupIEFormat();
                            lookupIEFormat.Id = readerResult.GetValue<int>("Id");
                            lookupIEFormat.Extension = readerResult.GetStringValue("Extension");
                            lookupIEFormat.Name = readerResult.GetStringValue("Name");
                            // Turns the name into a description|pattern pair with the extension
                            // upper-cased twice, e.g. Name "Text" and Extension "csv" give "Text
                            // (.CSV)|*.CSV". Extension is used without a null check here.
                            lookupIEFormat.Name += " (." + lookupIEFormat.Extension.ToUpperInvariant() + ")|*." + lookupIEFormat.Extension.ToUpperInvariant();

                            // IsSpecific is read as a short; only the exact value 1 gives true, so
                            // 0 or 2 both give false.
                            if (readerResult.GetValue<short>("IsSpecific") == 1)
                            {
                                lookupIEFormat.IsSpecific = true;
                            }
                            else
                            {
                                lookupIEFormat.IsSpecific = false;
                            }

                            lookupIEFormatCollection.Add(lookupIEFormat);
                        }
                    }
                }

                // On failure Value stays unset and the session is disposed without Complete, so
                // callers must check IsSuccess before using Value.
                if (businessResult.IsSuccess)
                {
                    businessResult.Value = lookupIEFormatCollection;
                    session.Complete();
                }
            }

            // The same BusinessResult carries both the collection and any violations raised by the
            // session.
            return businessResult;
        }

        /// <summary>
        /// Loads the IE imports and exports for the given concept according to the given filter, and establish if
        /// the current user has the rights to export or importat. 
        /// </summary>
        /// <param name="filter">A set of filters containing all conditions to filter an Import/Export collection.</param>
        /// <param name="businessResult">If a violation is encountered, a message is raised. </param>
        /// <returns>Returns a lists of Imports/Exports (If Success) or null (If Error)</returns>
        /// <seealso cref="ILoadService.LoadImport(ImportFilter, out BusinessResult)"/>
        /// <contract>
        /// <para> If loadingLevel is BusinessObject, a id must be given </para> 
        /// <para> For contract, list of imports reset </para> 
        /// <para> At the end, imports are loaded and their paths </para>
        /// </contract>
        public LookupImportCollection LoadImport(LookupImportFilter filter, out BusinessResult businessResult)
        {
            // Contract
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Remains null if the query never opens a reader; the SqlException path also returns
            // null.
            LookupImportCollection lookupImportCollection = null;

            LookupImport lookupImport;

            string query;
            SqlCommand command;
            SqlDataReader reader;

            // Filled later with one entry per loaded import, nulls included, when rights are
            // applied.
            List<int?> computedRightIds = new List<int?>();
            BusinessResult<List<int?>> loadImportComputedRightIdsBusinessResult = new BusinessResult<List<int?>>();
            
            // Service to check right
            RightRuleService rightRuleService = new RightRuleService();
            // Assigned right after the filter check so the out parameter is set on every return
            // path, including the early return from the SqlException handler.
            businessResult = new BusinessResult();

            // RequiresNew starts a transaction independent of any ambient one; it is completed
            // only when no violations were collected, otherwise disposal rolls it back.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // The method opens its own connection instead of accepting one, and every later
                // step (rights lookup, settings loading) reuses this same connect.
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();
                    // DISTINCT is needed because the join to IE_SelectedConcept yields one row per
                    // selected concept. IsAuthorizedInstanceRight is 1 when ImportCategoryId is 1,
                    // or when it is 3 and the IE belongs to a domain other than the current one;
                    // otherwise it is the result of the instance-right subquery built for the
                    // current user.
                    query = @"SELECT DISTINCT PV.IE.Id as Id,
                                            PV.IEFormat.Extension as Extension,
                                            PV.IE.DisplayOrder as DisplayOrder,
                                            PV.IE.IEFormatId as FormatId,
                                            PV.TaskPV.Name as ClientName," 
                                            + SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId", "Name") + ", " 
                                            + SqlQueryService.GetResourceString("PV.IEFormat.NameResourceId", "FormatName") + @",
                                                    (CASE WHEN PV.IE.ImportCategoryId = 1 THEN 1
                                                     WHEN (PV.IE.ImportCategoryId = 3 AND PV.IE.DomainId <> @DomainId) THEN 1
                                                    ELSE (" + RightRuleService.GetQueryIsAuthorizedInstanceRight("PV.TaskPV.InstanceRightId", Progiciel.ServiceModel.ServiceContext.Current.UserId) + @") END) as IsAuthorizedInstanceRight,
                                            PV.IE.ComputedRightId
                                            FROM PV.IE
                                            INNER JOIN PV.IEFormat ON PV.IEFormat.Id = PV.IE.IEFormatId
                                            INNER JOIN PV.TaskPV ON PV.TaskPV.Id = PV.IE.Id
                                            INNER JOIN PV.IE_SelectedConcept ON PV.IE_SelectedConcept.IEId = PV.IE.Id
                                            WHERE (PV.IE.DomainId = @DomainId OR PV.IE.DomainId = @LanlavikDomainId)
                                            AND (PV.TaskPV.DomainId = @DomainId OR PV.TaskPV.DomainId = @LanlavikDomainId)";

                    // Concept.None means no concept filter, so imports for every selected concept
                    // are returned, and DISTINCT collapses the repeated rows.
                    if (filter.ConceptId != Concept.None)
                    {
                        query += @" AND PV.IE_SelectedConcept.ConceptId = @ConceptId ";
                    }

                    // Only IEKindId 1 rows are kept. DisplayOrder is in the select list, which SQL
                    // Server requires when ORDER BY is combined with DISTINCT.
                    query += @" AND PV.IE.IEKindId = 1
                                            Order By DisplayOrder;";

                    try
                    {
                        // The command variable is declared at method level but only used inside
                        // this using block.
                        using (command = connect.CreateSqlCommand(query))
                        {
                            // Clears the parameters
                            command.Parameters.Clear();

                            // These two parameters back the domain tests on both PV.IE and
                            // PV.TaskPV, and the CASE expression's comparison with @DomainId.
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                            if (filter.ConceptId != Concept.None)
                            {
                                // The enum's string value is parsed with Convert.ToInt32, so it
                                // must be numeric text; anything else throws FormatException
                                // before the query runs.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter(
                                                    "@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(filter.ConceptId), CultureInfo.CurrentCulture)));
                            }

                            // The query text names @UserId only through the fragment from
                            // GetQueryIsAuthorizedInstanceRight. The context UserId string must be
                            // in a Guid format, or the Guid constructor throws.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", new Guid(Progiciel.ServiceModel.ServiceContext.Current.UserId)));

                            using (reader = command.ExecuteReader())
                            {
                                // Created once the reader is open, so an empty result gives an
                                // empty collection rather than null.
                                lookupImportCollection = new LookupImportCollection();

                                while (reader.Read())
                                {
                                    Boolean isRightAuthorized;
                                    // Any value other than exactly 1 counts as not authorised, and
                                    // such rows are never turned into LookupImport objects.
                                    int rightAuthorized = SqlQueryService.GetIntFromDataReader(reader, "IsAuthorizedInstanceRight");

                                    if (rightAuthorized == 1)
                                    {
                                        isRightAuthorized = true;
                                    }
                                    else
                                    {
                                        isRightAuthorized = false;
                                    }

                                    if (isRightAuthorized)
                                    {
                                        lookupImport = new LookupImport();
                                        // PV.TaskPV is joined on the same Id, so this Guid
                                        // identifies both the IE row and its task.
                                        lookupImport.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");

                                        lookupImport.FormatId = SqlQueryService.GetIntFromDataReader(reader, "FormatId");

                                        //Le champ "description" n'est pas utilisé pour le nom des IEs (pas renseigné).
                                        //on utilise le nom du tâche de PV (TaskPV.Name)
                                        //le Client veut pouvoir surcharger ce nom sans modifier la traduction. c'est pourquoi on utilise 
                                        //d'abord TaskPV.Name

                                        string iEname = SqlQueryService.GetStringFromDataReader(reader, "ClientName");
                                        // Example: ClientName empty and resource Name "Import A"
                                        // gives "Import A"; a non-empty ClientName always wins
                                        // over the translated name.
                                        if (String.IsNullOrEmpty(iEname))
                                        {
                                            lookupImport.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                        }
                                        else
                                        {
                                            lookupImport.Name = iEname;
                                        }

                                        // FormatName comes from the IEFormat resource expression
                                        // aliased "FormatName" in the query.
                                        lookupImport.Extension = SqlQueryService.GetStringFromDataReader(reader, "Extension");
                                        lookupImport.FormatName = SqlQueryService.GetStringFromDataReader(reader, "FormatName");
                                        // ComputedRightId is nullable; a null value takes part in
                                        // the rights filter below as an ordinary list entry.
                                        lookupImport.ComputedRightId = SqlQueryService.GetNullableIntFromDataReader(reader, "ComputedRightId");
                                        lookupImportCollection.Add(lookupImport);
                                    }
                                }
                            }
                        }

                        // fill import right from right manager
                        if (filter.ApplyRights && lookupImportCollection.IsNotNullOrEmpty())
                        {
                            // One entry per import, in collection order, duplicates and nulls
                            // kept.
                            computedRightIds = lookupImportCollection.Select(item => item.ComputedRightId).ToList();

                            // Runs on the same connect, so the rights lookup executes inside this
                            // method's transaction scope.
                            loadImportComputedRightIdsBusinessResult = rightRuleService.GetAuthorizedComputedRights(computedRightIds, connect);

                            // Merging means a rights failure blocks scope.Complete below, though
                            // the collection is still returned.
                            businessResult.Merge(loadImportComputedRightIdsBusinessResult);

                            // Three outcomes: success with a non-empty list keeps only listed
                            // imports; an empty list, even on failure, clears everything; a null
                            // list, or a non-empty list after a failure, leaves the collection
                            // untouched. Example: authorised ids 5 and 7 with imports 5, 6 and
                            // null keep only import 5.
                            if (businessResult.IsSuccess && loadImportComputedRightIdsBusinessResult.Value.IsNotNullOrEmpty())
                            {
                                // An import with a null ComputedRightId survives only if the
                                // authorised list itself contains null.
                                lookupImportCollection.RemoveAll(item => !loadImportComputedRightIdsBusinessResult.Value.Contains(item.ComputedRightId));
                            }
                            else if (loadImportComputedRightIdsBusinessResult.Value != null && loadImportComputedRightIdsBusinessResult.Value.Count == 0)
                            {
                                lookupImportCollection.Clear();
                            }
                        }

                        // Settings are looked up only for imports that survived both the
                        // instance-right check and the rights filter.
                        if (lookupImportCollection.IsNotNullOrEmpty())
                        {
                            foreach (LookupImport import in lookupImportCollection)
                            {
                                BusinessResult businessResultSettings = new BusinessResult();
                                // One settings load per import on the shared connect. The "as"
                                // cast gives null for any result that is not IESettings, and then
                                // PathFile keeps its default.
                                IESettings iESettings = new IESettingsDalService().LoadSettings(PVContextLevel.IE, import.Id, connect, out businessResultSettings) as IESettings;
                                // A violation from any single settings load is merged, which
                                // blocks scope.Complete for the whole call.
                                businessResult.Merge(businessResultSettings);

                                if (iESettings != null && iESettings.FileTransportParameters != null && !string.IsNullOrEmpty(iESettings.FileTransportParameters.FilePath))
                                {
                                    import.PathFile = iESettings.FileTransportParameters.FilePath;
                                }
                            }
                        }

                        // Completion depends on HasViolations rather than IsSuccess; without
                        // Complete, disposing the scope rolls the transaction back.
                        if (!businessResult.HasViolations())
                        {
                            scope.Complete();
                        }
                    }
                    catch (SqlException sqle)
                    {
                        // Only SqlException is caught here; it is converted into violations on
                        // businessResult, and other exception types propagate to the caller.
                        new SqlDataExceptionHandler<LookupImport>().Analyze(sqle, businessResult);
                        // Returns a null collection; the scope is disposed without Complete.
                        return default;
                    }
                }
            }

            // The collection is returned even when violations blocked scope completion, so callers
            // must inspect businessResult as well.
            return lookupImportCollection;
        }

        /// <summary>
        /// Loads the IE exports for the given concept according to the given filter.
        /// </summary>
        /// <param name="filter">A set of filters containing all conditions to filter an export collection.</param>
        /// <returns>Returns a list of Exports </returns>
        /// <seealso cref="ILoadService.LoadExport(ExportFilter)"/>
        /// <contract>
        /// <para>If loadingLevel is BusinessObject, a id must be given </para>
        /// <para>The exports are loaded</para>
        /// <para>It checks all rights according to ApplyRights flag</para>
        /// </contract>
        public BusinessResult<IEnumerable<LookupExport>> LoadExport(LookupExportFilter filter)
        {
            // Contract
            ParameterHelper.CheckNullParameter(filter, "filter");

            // ConceptId is required only when no ids are given, matching the query branch below
            // that uses it.
            if (filter.IdsToLoad == null || filter.IdsToLoad.Count == 0)
            {
                ParameterHelper.CheckNullParameter(filter.ConceptId, "filter.ConceptId");
            }

            LookupExport lookupExport;
            // Created up front, so on the normal path Value is an empty collection rather than
            // null when no rows match.
            LookupExportCollection lookupExportCollection = new LookupExportCollection();

            string query;
            SqlCommand command;
            SqlDataReader reader;

            List<int?> computedRightIds = new List<int?>();
            BusinessResult<List<int?>> loadExportComputedRightIdsBusinessResult = new BusinessResult<List<int?>>();
            // Service to check right
            RightRuleService rightRuleService = new RightRuleService();
            // The only carrier of violations for this method; on the SqlException path it is
            // returned without a Value.
            BusinessResult<IEnumerable<LookupExport>> businessResult = new BusinessResult<IEnumerable<LookupExport>>();
            // Same pattern as LoadImport: an independent transaction on a connection owned by this
            // method.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {

                    // Opened inside the scope, before the query is built, and closed when the
                    // using block disposes connect.
                    connect.Open();

                    // Unlike LoadImport, the domain test also covers IE_SelectedConcept, there is
                    // no DISTINCT, and only IEKindId 2 rows are selected.
                    query = @"SELECT PV.IE.Id as Id,
                                                                 PV.IE.DisplayOrder as DisplayOrder, " + SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId", "Name") + @", PV.IE.ComputedRightId 
                                                          FROM  PV.IE 
                                                          INNER JOIN PV.TaskPV ON PV.TaskPV.Id = PV.IE.Id 
                                                          INNER JOIN PV.IE_SelectedConcept ON PV.IE_SelectedConcept.IEId = PV.IE.Id 
                                                          WHERE (PV.IE.DomainId = @DomainId OR PV.IE.DomainId = @LanlavikDomainId) 
                                                            AND (PV.IE_SelectedConcept.DomainId = @DomainId OR PV.IE_SelectedConcept.DomainId = @LanlavikDomainId) 
                                                            AND (PV.TaskPV.DomainId = @DomainId OR PV.TaskPV.DomainId = @LanlavikDomainId)                                                             
                                                           AND PV.IE.IEKindId = 2";

                    // Any given id switches to lookup by id. Without ids, the concept filter
                    // applies.
                    if (filter.IdsToLoad != null && filter.IdsToLoad.Count > 0)
                    {
                        // IE.Id is a Guid, so @ExportIds is bound as a Guid table-valued
                        // parameter.
                        query += " AND PV.IE.Id IN (SELECT Id FROM @ExportIds)";
                    }
                    else
                    {
                        // Used only when no ids are given; this is the case in which the contract
                        // check above guaranteed a ConceptId.
                        query += " AND PV.IE_SelectedConcept.ConceptId = @ConceptId";
                    }

                    // Both branches end without a trailing space, so the leading space here keeps
                    // ORDER BY separate.
                    query += " ORDER BY DisplayOrder;";

                    try
                    {
                        using (command = connect.CreateSqlCommand(query))
                        {
                            // Clears the parameters
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            // @ConceptId is bound in both branches; in the ids branch the query
                            // does not use it, but the conversion still runs, so ConceptId must
                            // map to numeric text either way.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter(
                                                "@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(filter.ConceptId), CultureInfo.CurrentCulture)));

                            if (filter.IdsToLoad != null && filter.IdsToLoad.Count > 0)
                            {
                                // Added under the same test as the query branch, so @ExportIds
                                // exists exactly when the SQL references it.
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ExportIds", filter.IdsToLoad));
                            }

                            using (reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    lookupExport = new LookupExport();
                                    // No instance-right check is made per row here, unlike
                                    // LoadImport; only the optional rights filter below narrows
                                    // the list.
                                    lookupExport.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                    lookupExport.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                    // Nullable, and compared as such against the authorised list
                                    // below.
                                    lookupExport.ComputedRightId = SqlQueryService.GetNullableIntFromDataReader(reader, "ComputedRightId");

                                    lookupExportCollection.Add(lookupExport);
                                }
                            }
                        }

                        // fill export right from right manager
                        if (filter.ApplyRights && lookupExportCollection.IsNotNullOrEmpty())
                        {
                            // One entry per export, in collection order, nulls kept.
                            computedRightIds = lookupExportCollection.Select(item => item.ComputedRightId).ToList();

                            // Runs on the same connect, inside this method's transaction scope.
                            loadExportComputedRightIdsBusinessResult = rightRuleService.GetAuthorizedComputedRights(computedRightIds, connect);

                            // A failure merged here blocks scope.Complete but still lets the
                            // collection be assigned to Value at the end.
                            businessResult.Merge(loadExportComputedRightIdsBusinessResult);

                            // A null authorised list leaves every export in place. An empty
                            // one clears the list, as in LoadImport.
                            if (businessResult.IsSuccess && loadExportComputedRightIdsBusinessResult.Value != null && loadExportComputedRightIdsBusinessResult.Value.Any())
                            {
                                // Example: authorised ids 2 and 9 with exports 2, 4 and 9 keep
                                // exports 2 and 9; an export with a null ComputedRightId stays
                                // only if null is listed.
                                lookupExportCollection.RemoveAll(item => !loadExportComputedRightIdsBusinessResult.Value.Contains(item.ComputedRightId));
                            }
                            else if (loadExportComputedRightIdsBusinessResult.Value != null && loadExportComputedRightIdsBusinessResult.Value.Count == 0)
                            {
                                lookupExportCollection.Clear();
                            }
                        }

                        // Violations from the rights lookup keep the transaction from completing.
                        if (!businessResult.HasViolations())
                        {
                            scope.Complete();
                        }
                    }
                    catch (SqlException sqle)
                    {
                        // Converts the SqlException into violations on businessResult.
                        new SqlDataExceptionHandler<LookupExport>().Analyze(sqle, businessResult);
                        // A SQL error returns the BusinessResult without a value, so callers see
                        // the violations.
                        return businessResult;
                    }
                }
            }

            // Reached whenever no SqlException occurred, so Value is set even if rights violations
            // were merged; callers should check IsSuccess.
            businessResult.Value = lookupExportCollection;
            return businessResult;
        }

        /// <summary>
        /// Load the concepts to associate with the variables
        /// </summary>
        /// <param name="filter">Filter used to load lookup concept</param>
        /// <returns>Business result containing concepts</returns>
        /// <seealso cref="ILoadService"/>
        /// <contract>
        /// <para>Concepts list is empty</para>
        /// <para>Load all concepts</para>
        /// <para>If loadingLevel is BusinessObject, a id must be given</para>
        /// <para>If loadingLevel is MultiBO, no id must be given</para>
        /// <para>If loadingLevel is Application , no id must be given</para>
        /// <para>A concept cannot be its own associable parrent</para>
        /// </contract>
        public BusinessResult<IEnumerable<LookupAssociableConcept>> LoadAssociation(LookupAssociableConceptFilter filter)
        {
            // Contract
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Application level needs concept ids; every other level needs an import id, and the
            // query and parameters below branch on the same test.
            if (filter.LoadingLevel == LoadingLevel.Application)
            {
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "filter.IdsToLoad");
            }
            else
            {
                ParameterHelper.CheckNullParameter(filter.ImportId, "filter.ImportId");
            }

            // Holds both the concept list and any violations raised by the session.
            BusinessResult<IEnumerable<LookupAssociableConcept>> businessResult = new BusinessResult<IEnumerable<LookupAssociableConcept>>();

            // Query
            string query = @"SELECT DISTINCT Concept.Id," + SqlQueryService.GetResourceStringFromTarget("PV_System.Concept.NameResourceId", "Text") + @"
                                    FROM PV.IE_Variable
                                    INNER JOIN PV.Variable ON Variable.Id = IE_Variable.VariableId
                                    INNER JOIN  PV_System.IEConcept ON IEConcept.IEConceptId = Variable.ConceptId
                                    INNER JOIN PV_System.Concept ON Concept.Id = IEConcept.IEConceptId
                                    WHERE IE_Variable.IsAssociated = 1 
                                        AND IEConcept.IsAssociable = 1 
                                        AND IEConcept.CanCreateAssociationBO = 1";

            // Application level lists associable concepts of the given concept ids; other levels
            // list those of one import's associated variables. DISTINCT in the query collapses
            // concepts reached through several variables.
            if (filter.LoadingLevel == LoadingLevel.Application)
            {
                query += " AND Variable.ConceptId IN (SELECT Id FROM @ConceptIds)";
            }
            else
            {
                query += " AND IE_Variable.IEId = @ImportId";
            }

            // No connect is passed, so the session does not join a caller's connection.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // Get values
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    // Mirrors the query branch so that only the referenced parameter is bound.
                    if (filter.LoadingLevel == LoadingLevel.Application)
                    {
                        // Concept ids are ints, so an int table-valued parameter is used.
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ConceptIds", filter.IdsToLoad));
                    }
                    else
                    {
                        // Used only for the non-Application levels, where the contract check above
                        // required ImportId.
                        command.SetParam("@ImportId", filter.ImportId);
                    }

                    using (DataAccessReaderResult readerResult = command.ExecuteReader())
                    {
                        // Set values
                        List<LookupAssociableConcept> lookupConcepts = new List<LookupAssociableConcept>();

                        while (readerResult.Read())
                        {
                            LookupAssociableConcept concept = new LookupAssociableConcept();
                            concept.Id = readerResult.GetValue<int>("Id");
                            concept.Name = readerResult.GetStringValue("Text");
                            lookupConcepts.Add(concept);
                        }

                        // Value is assigned as soon as reading ends, before the success test; only
                        // session.Complete depends on IsSuccess here.
                        businessResult.Value = lookupConcepts;
                    }
                }

                // Without Complete the session is disposed unfinished.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Load PV_System into concept tables named IEConcept
        /// Only the concepts of this table can be customized
        /// </summary>
        /// <param name="filter">Filter used to load lookup concept</param>
        /// <param name="connect">Share transaction when called by another service</param>
        /// <returns>Business result containing concepts</returns>
        /// <seealso cref="ILoadIEService.LoadIECustomConcepts"/>
        /// <contract>
        /// <para>Concepts list is empty</para>
        /// <para>Load all concepts</para>
        /// <para>If loadingLevel is BusinessObject, a id must be given</para>
        /// <para>If loadingLevel is MultiBO, no id must be given</para>
        /// <para>If loadingLevel is Application, no id must be given</para>
        /// </contract>
        public BusinessResult<List<LookupConcept>> LoadIECustomConcepts(LookupConceptFilter filter, ConnectBase connect)
        {
            // Reused for every row read below.
            LookupConcept concept;
            List<LookupConcept> concepts;
            // Holds the concept list and any violations raised by the session.
            BusinessResult<List<LookupConcept>> businessResult = new BusinessResult<List<LookupConcept>>();

            // Contract
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Query
            string query = @"SELECT PV_System.IEConcept.IEConceptId, PV_System.IEConcept.CanIEUpdate, " + SqlQueryService.GetResourceStringFromTarget("PV_System.Concept.NameResourceId", "Name ") +
                                @"FROM PV_System.Concept
								INNER JOIN PV_System.IEConcept ON PV_System.IEConcept.IEConceptId = PV_System.Concept.Id
								WHERE PV_System.IEConcept.DomainId = @lanlavikDomainId ";
            // Requested ids take priority. At Application level without ids only customisable
            // concepts are kept, and at other levels every IEConcept in the Lanlavik domain is
            // returned.
            if (filter.IdsToLoad != null && filter.IdsToLoad.Any())
            {
                // The WHERE clause ends with a space, so this AND can follow it directly.
                query += "AND PV_System.Concept.Id IN (SELECT Id FROM @IdsToLoad)";
            }
            else if (filter.LoadingLevel == LoadingLevel.Application)
            {
                query += "AND PV_System.IEConcept.IsIECustomizable = 1";
            }

            // Name is the alias produced by the resource expression in the select list; ORDER BY
            // can refer to it because aliases are visible there.
            query += "ORDER BY Name ASC ;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    // Only the Lanlavik domain id is bound; the current domain plays no part in
                    // this query.
                    command.SetParam("@lanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    if (filter.IdsToLoad != null && filter.IdsToLoad.Any())
                    {
                        // Added under the same test as the query branch, so @IdsToLoad exists
                        // exactly when referenced.
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IdsToLoad", filter.IdsToLoad));
                    }

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        concepts = new List<LookupConcept>();
                        while (reader.Read())
                        {
                            // The success test runs per row, so after a failure the loop keeps
                            // reading but adds nothing.
                            if (businessResult.IsSuccess)
                            {
                                concept = new LookupConcept();
                                concept.Id = reader.GetValue<int>("IEConceptId");
                                concept.Name = reader.GetStringValue("Name");

                                // Only 0 gives false here, unlike IsSpecific in LoadIEFormat: any
                                // non-zero CanIEUpdate value, e.g. 2, gives true.
                                if (reader.GetValue<short>("CanIEUpdate") == 0)
                                {
                                    concept.CanIEUpdate = false;
                                }
                                else
                                {
                                    concept.CanIEUpdate = true;
                                }

                                concepts.Add(concept);
                            }
                        }
                    }
                }

                // Value stays unset on failure, and the session is disposed without Complete.
                if (businessResult.IsSuccess)
                {
                    businessResult.Value = concepts;
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Load all concept keys in PV.IEConceptKey
        /// Warning : Only ConceptKeys with IsAvailableInBO set to true are returned
        /// </summary>
        /// <param name="lookupConceptKeyFilter">Filter used to load concept</param>
        /// <param name="connect">Share transaction when called by another service</param>
        /// <returns>Business result containing concept keys</returns>
        /// <seealso cref="ILoadService(LookupConceptFilter)"/>
        /// <contract>
        /// <para>Concepts list is empty</para>
        /// <para>Load all concepts</para>
        /// <para>If loadingLevel is BusinessObject, a id must be given</para>
        /// <para>If loadingLevel is MultiBO, no id must be given</para>
        /// <para>If loadingLevel is Application, no id must be given</para>
        /// </contract>
        public BusinessResult<List<LookupConceptKey>> LoadIEConceptKeys(LookupConceptKeyFilter lookupConceptKeyFilter, ConnectBase connect)
        {
            // Cas du Unknown (0): c'est quand il n'y a rien et les ids ne sont pas spécifié.
            BusinessResult<List<LookupConceptKey>> businessResult = new BusinessResult<List<LookupConceptKey>>();

            // The filter must be non-null before its members are read below.
            ParameterHelper.CheckNullParameter(lookupConceptKeyFilter, "lookupConceptKeyFilter");
            ParameterHelper.CheckNullParameter(lookupConceptKeyFilter.ConceptId, "lookupConceptKeyFilter.ConceptId");

            // Declarations
            List<LookupConceptKey> conceptKeys;
            // Reused for every row read below.
            LookupConceptKey conceptKey;

            // Query
            string query = @"SELECT PV.IEConceptKey.Id, " + SqlQueryService.GetResourceStringFromTarget("PV.IEConceptKey.NameResourceId", "Name ") + @" , PV.IEConceptKey.ConceptId
								FROM PV.IEConceptKey
								WHERE (PV.IEConceptKey.DomainId = @DomainId OR PV.IEConceptKey.DomainId = @LanlavikDomainId)
                                AND PV.IEConceptKey.IsAvailableInBO = 1 ";
            // Ids win over the concept; with no ids and ConceptId 0, only the domain and
            // IsAvailableInBO tests apply, so every available key of both domains is returned.
            if (lookupConceptKeyFilter.IdsToLoad != null && lookupConceptKeyFilter.IdsToLoad.Any())
            {
                // The base query ends with a space after IsAvailableInBO = 1, so each appended AND
                // clause is separated from it.
                query += "AND PV.IEConceptKey.Id IN (SELECT Id FROM @IdsToLoad)";
            }
            else
            {
                if (lookupConceptKeyFilter.ConceptId != 0)
                {
                    query += "AND PV.IEConceptKey.ConceptId = @conceptId";
                }
            }

            // Name is the alias from the resource expression; the leading space separates ORDER BY
            // from either appended clause.
            query += " ORDER BY Name";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    // Both domain ids are always referenced by the base query, so they are set
                    // unconditionally.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    if (lookupConceptKeyFilter.IdsToLoad != null && lookupConceptKeyFilter.IdsToLoad.Any())
                    {
                        // Concept-key ids are Guids, as GetGuidValue("Id") shows below, hence a
                        // Guid table parameter.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupConceptKeyFilter.IdsToLoad));
                    }
                    else
                    {
                        if (lookupConceptKeyFilter.ConceptId != 0)
                        {
                            // Bound only in the branch whose SQL references @conceptId.
                            command.SetParam("@conceptId", lookupConceptKeyFilter.ConceptId);
                        }
                    }

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        conceptKeys = new List<LookupConceptKey>();

                        while (reader.Read())
                        {
                            // After a failure, rows are still read but skipped rather than ending
                            // the loop.
                            if (businessResult.IsSuccess)
                            {
                                conceptKey = new LookupConceptKey();
                                conceptKey.Id = reader.GetGuidValue("Id");
                                conceptKey.Name = reader.GetStringValue("Name");
                                conceptKey.ConceptId = reader.GetValue<int>("ConceptId");

                                conceptKeys.Add(conceptKey);
                            }
                        }
                    }
                }

                // Value stays unset on failure, and the session is disposed without Complete.
                if (businessResult.IsSuccess)
                {
                    businessResult.Value = conceptKeys;
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Load variables in IE_Variable
        /// Specify ConceptKeyId to identify the variables
        /// </summary>
        /// <param name="defaultFilterSettings">Value of the defaultFilterSettings status bar on the IE service, null if it's the IEDal service</param>
        /// <param name="lookupIEVariableFilter">Filter used to load closed post identify codes</param>
        /// <param name="connect">Share transaction when called by another service</param>
        /// <returns>Business result containing closed post identify codes</returns>
        /// <seealso cref="ILoadIEService.LoadIEVariables(LookupIEVariableFilter, ConnectBase)"/>
        /// <contract>
        /// <para>Concepts list is empty</para>
        /// <para>Load all concepts</para>
        /// <para>If loadingLevel is BusinessObject, a id must be given</para>
        /// <para>If loadingLevel is MultiBO, no id must be given</para>
        /// <para>If loadingLevel is Application , no id must be given</para>
        /// Specify  a ConceptKeyId to identify the variables
        /// </contract>
        public BusinessResult<List<LookupIEVariable>> LoadIEVariables(DefaultFilterSettings defaultFilterSettings, LookupIEVariableFilter lookupIEVariableFilter, ConnectBase connect)
        {
            // Cas du Unknown (0): c'est quand il n'y a rien et les ids ne sont pas spécifié.
            BusinessResult<List<LookupIEVariable>> businessResult = new BusinessResult<List<LookupIEVariable>>();
            // Reassigned per row, and reused in the duplicate branch to point at an already
            // collected variable.
            LookupIEVariable lookupVariable;
            List<LookupIEVariable> lookupIEVariables;
            // Built once by LoadIEVariableQueryBuilder from the same filter whose IEId also drives
            // the parameter choice below.
            string query;

            // Runs before the filter check and writes its errors into businessResult; if that
            // leaves the result unsuccessful, every row is skipped and no Value is set.
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
            ParameterHelper.CheckNullParameter(lookupIEVariableFilter, "lookupIEVariableFilter");

            // The builder chooses between the IE-based query and the concept-based UNION query
            // from filter.IEId.
            query = LoadIEVariableQueryBuilder(lookupIEVariableFilter);
            // The session shares the caller's connect when one is given.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect,businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    // @conceptKeyId is referenced by both query shapes in their
                    // IEConceptKey_Variable join, so it is always bound, even when empty.
                    command.SetParam("@domainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@lanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.SetParam("@conceptKeyId", lookupIEVariableFilter.ConceptKeyId);

                    // The parameter choice mirrors the builder: @IEId for the IE shape, @conceptId
                    // for the concept-based shape.
                    if (!lookupIEVariableFilter.IEId.IsNullOrEmpty())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@IEId", lookupIEVariableFilter.IEId));
                    }
                    else
                    {
                        command.SetParam("@conceptId", lookupIEVariableFilter.ConceptId);
                    }

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        lookupIEVariables = new List<LookupIEVariable>();

                        while (reader.Read())
                        {
                            if (businessResult.IsSuccess)
                            {
                                // Maps the row and computes LookupText, which drives both
                                // deduplication and the final order.
                                lookupVariable = UpdateLookupVariable(lookupIEVariableFilter, reader);

                                // Both authorisations must pass; the filter's ConceptId is cast to
                                // the Concept enum for them.
                                if (IEDalService.AuthorizeVariable((Concept)lookupIEVariableFilter.ConceptId, lookupVariable.Code, functionManager)
                                    && IEDalService.AuthorizeVariableBO(defaultFilterSettings, (Concept)lookupIEVariableFilter.ConceptId, lookupVariable, functionManager))
                                {
                                    // Add the variable only if it was not already added (or if the same id is guaranteed to have same code)
                                    if (!lookupIEVariables.Any(variable => variable.LookupText == lookupVariable.LookupText))
                                    {
                                        // The first row carrying a given LookupText is kept, so
                                        // the SQL row order decides which duplicate survives.
                                        lookupIEVariables.Add(lookupVariable);
                                    }
                                    else if (lookupIEVariables.Any(variable => variable.Id == reader.GetGuidValue("Id")))
                                    {
                                        lookupVariable = lookupIEVariables.First(variable => variable.Id == reader.GetGuidValue("Id"));
                                        lookupVariable.UnitKinds |= EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.List.Unit.UnitKinds>(reader.GetStringValue("UnitKindCode"));
                                    }
                                }
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    // Rows with an empty LookupText are dropped and the rest are ordered by
                    // LookupText with the default string comparer, replacing any order the SQL
                    // produced.
                    businessResult.Value = lookupIEVariables
                        .Where(variable => !string.IsNullOrEmpty(variable.LookupText))
                        .OrderBy(variableOrder => variableOrder.LookupText)
                        .ToList();
                    // Value stays unset on failure, and the session is disposed without Complete.
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Query builder for LoadIEVariables
        /// </summary>
        /// <param name="lookupIEVariableFilter">Filter used to load closed post identify codes</param>
        private static string LoadIEVariableQueryBuilder(LookupIEVariableFilter lookupIEVariableFilter)
        {
            //Declaration
            string query = string.Empty;
            // Columns shared by both shapes: id, concept, type kind, code and the variable's
            // resource name aliased VariableName.
            query = @"SELECT variables.Id, variables.ConceptId, variables.VariableTypeKindId, variables.Code, " + SqlQueryService.GetResourceStringFromTarget("variables.ResourceId", "VariableName") + @", ";

            // A non-empty IEId reads the variables attached to that IE; otherwise a UNION over the
            // concept and its linked concepts is wrapped as the derived table "variables".
            if (!lookupIEVariableFilter.IEId.IsNullOrEmpty())
            {
                // IE shape: Required is forced to 1 when the variable belongs to @conceptKeyId,
                // otherwise it is IEIsRequired. keyConcept comes from
                // ie_variable.VariableConceptId and IEVariable is LEFT OUTER joined, so both
                // VariableConceptId and NeedsUnit can be NULL. This shape has no ORDER BY.
                query += SqlQueryService.GetResourceStringFromTarget("concept.NameResourceId", "ConceptName") + @", ieConcept.IsAssociable, variable_unitKind.UnitKindCode, 
									CASE WHEN IEConceptKey_Variable.VariableId IS NULL  THEN  variables.IEIsRequired
                                                ELSE CAST(1 AS smallInt) END as Required, variables.IsNaming, IEVariable.NeedsUnit, keyConcept.Id as VariableConceptId, " + SqlQueryService.GetResourceStringFromTarget("keyConcept.NameResourceId", "keyConceptName") + @" FROM PV.IE_Variable ie_variable
                                    INNER JOIN  PV.Variable variables ON variables.Id = ie_variable.VariableId
                                    LEFT OUTER JOIN PV.IEVariable IEVariable ON IEVariable.IEVariableId = variables.Id
                                    INNER JOIN PV_System.Concept concept ON concept.Id = variables.ConceptId
                                    LEFT OUTER JOIN PV_System.Concept keyConcept ON keyConcept.Id = ie_variable.VariableConceptId
                                    LEFT OUTER JOIN PV_System.IEConcept ieConcept ON  concept.Id = ieConcept.IEConceptId
                                    LEFT OUTER JOIN PV.IEConceptKey_Variable ON PV.IEConceptKey_Variable.IEConceptKeyId = @conceptKeyId AND PV.IEConceptKey_Variable.VariableId = ie_variable.VariableId
									LEFT OUTER JOIN PV.Variable_UnitKind variable_unitKind ON variable_unitKind.VariableId = variables.Id
									WHERE (variables.DomainId = @domainId OR variables.DomainId = @lanlavikDomainId)
										AND ie_variable.IEId = @IEId";
            }
            else
            {
                // First UNION part: importable variables of @conceptId itself. Here IEVariable is
                // INNER joined, and ConceptName is the concept's resource id, resolved by the
                // outer resource expression.
                query += SqlQueryService.GetResourceStringFromTarget("variables.ConceptName", "ConceptName") + @" , variables.UnitKindCode, variables.IsAssociable,  variables.Required, variables.IsNaming, variables.NeedsUnit, variables.VariableConceptId  FROM (
												SELECT variable.Id, variable.Code, variable.ConceptId, variable.ConceptId as VariableConceptId, variable.ResourceId, concept.NameResourceId as ConceptName, ieConcept.IsAssociable, variable.VariableTypeKindId, variable_unitKind.UnitKindCode, variable.IsNaming, 
                                                CASE  
                                                WHEN IEConceptKey_Variable.VariableId IS NULL  THEN  variable.IEIsRequired
                                                ELSE CAST(1 AS smallInt) END
                                                 as Required,
															ieVariable.NeedsUnit
												FROM PV.Variable variable
												INNER JOIN PV_System.Concept concept ON concept.Id = variable.ConceptId
												LEFT OUTER JOIN PV_System.IEConcept ieConcept ON  concept.Id = ieConcept.IEConceptId
                                                LEFt OUTER JOIN PV.IEConceptKey_Variable ON IEConceptKeyId = @conceptKeyId AND IEConceptKey_Variable.VariableId = variable.Id								
												INNER JOIN PV.IEVariable ieVariable ON (ieVariable.IEVariableId = variable.Id)
												LEFT OUTER JOIN PV.Variable_UnitKind variable_unitKind ON variable_unitKind.VariableId = variable.Id
												WHERE variable.ConceptId = @conceptId
													AND ieVariable.IsImportable = 1
													AND (variable.DomainId = @domainId OR variable.DomainId = @lanlavikDomainId)";

                // Only with a concept key: adds variables of linked concepts that also belong to
                // the main concept's key @conceptKeyId, with Required forced to 1 and limited to
                // the Lanlavik domain.
                if (!lookupIEVariableFilter.ConceptKeyId.IsNullOrEmpty())
                {
                    query += @"UNION SELECT Variable.Id, Variable.Code, LinkedKey.ConceptId, LinkedKey.ConceptId as VariableConceptId, Variable.ResourceId, concept.NameResourceId as ConceptName, ieConcept.IsAssociable, Variable.VariableTypeKindId, variable_unitKind.UnitKindCode,  Variable.IsNaming,CAST(1 AS smallInt) as Required, IEVariable.NeedsUnit								
                                            FROM PV.Variable AS Variable
                                            INNER JOIN PV.IEConceptKey_Variable AS VariableLinkedKeyConcept ON (VariableLinkedKeyConcept.DomainId = Variable.DomainId
																		    AND VariableLinkedKeyConcept.VariableId = Variable.Id)
                                            INNER JOIN PV.IEConceptKey AS LinkedKey ON (LinkedKey.DomainId = Variable.DomainId
																	            AND LinkedKey.Id = VariableLinkedKeyConcept.IEConceptKeyId)
                                            INNER JOIN PV_System.LinkedConcept AS LinkedConcept ON (LinkedConcept.ConceptId = LinkedKey.ConceptId)
                                            INNER JOIN PV.IEConceptKey AS ConceptKeyMainConcept ON (ConceptKeyMainConcept.DomainId = Variable.DomainId
																	                AND ConceptKeyMainConcept.ConceptId = LinkedConcept.MainConceptId)
                                            INNER JOIN PV.IEConceptKey_Variable AS ConceptKeyVariableMainConcept ON (ConceptKeyVariableMainConcept.DomainId = Variable.DomainId
																						     AND ConceptKeyVariableMainConcept.IEConceptKeyId = ConceptKeyMainConcept.Id
																						     AND ConceptKeyVariableMainConcept.VariableId = VariableLinkedKeyConcept.VariableId)
                                            INNER JOIN PV_System.Concept concept ON (concept.Id = LinkedKey.ConceptId
														             AND concept.DomainId = linkedConcept.DomainId)
                                            LEFT OUTER JOIN PV.IEVariable IEVariable ON (IEVariable.IEVariableId = variable.Id
														             AND IEVariable.DomainId = linkedConcept.DomainId)
                                            LEFT OUTER JOIN PV.Variable_UnitKind variable_unitKind ON (variable_unitKind.VariableId = variable.Id
															                AND variable_unitKind.DomainId = linkedConcept.DomainId)
                                            LEFT OUTER JOIN PV_System.IEConcept ieConcept ON (ieConcept.IEConceptId = LinkedKey.ConceptId
															              AND ieConcept.DomainId = linkedConcept.DomainId)
                                            WHERE LinkedConcept.MainConceptId = @ConceptId
                                            AND Variable.DomainId = @lanlavikDomainId
                                            AND ConceptKeyMainConcept.Id = @conceptKeyId";
                }

                // Third part: variables reached through linked concepts' keys that are available
                // in BO and not referential, with Required 0. UNION rather than UNION ALL drops
                // rows that are identical across the parts.
                query +=
                       @"
						UNION
						SELECT variable.Id, variable.Code, conceptKey.ConceptId, conceptKey.ConceptId as VariableConceptId, variable.ResourceId, concept.NameResourceId as ConceptName, ieConcept.IsAssociable, variable.VariableTypeKindId, variable_unitKind.UnitKindCode, variable.IsNaming, CAST(0 AS smallInt) as Required, IEVariable.NeedsUnit
						FROM PV_System.LinkedConcept linkedConcept
						INNER JOIN PV.IEConceptKey conceptKey ON conceptKey.ConceptId = linkedConcept.ConceptId
						INNER JOIN PV.IEConceptKey_Variable conceptKey_variable ON (conceptKey_variable.IEConceptKeyId = conceptKey.Id)
						INNER JOIN PV.Variable variable ON (variable.Id = conceptKey_variable.VariableId)
						LEFT OUTER JOIN PV.IEVariable IEVariable ON IEVariable.IEVariableId = variable.Id
						LEFT OUTER JOIN PV_System.IEConcept ieConcept ON ieConcept.IEConceptId = linkedConcept.ConceptId
						INNER JOIN PV_System.Concept concept ON concept.Id = conceptKey.ConceptId
						LEFT OUTER JOIN PV.Variable_UnitKind variable_unitKind ON variable_unitKind.VariableId = variable.Id
						WHERE linkedConcept.MainConceptId = @conceptId
							AND conceptKey.IsAvailableInBO = 1
							AND conceptKey.IsReferential = 0
							AND (variable.DomainId = @domainId OR variable.DomainId = @lanlavikDomainId)";

                // With a concept key, linked concepts are excluded when their own key shares a
                // variable with @conceptKeyId's variables that belongs to that linked concept.
                if (!lookupIEVariableFilter.ConceptKeyId.IsNullOrEmpty())
                {
                    query += @"AND linkedConcept.ConceptId Not IN 
					(Select linkedConcept.ConceptId 					
	                                            FROM PV_System.LinkedConcept linkedConcept 					
	                                            INNER JOIN PV.IEConceptKey conceptKeyMainConcept
                                             ON conceptKeyMainConcept.ConceptId = @conceptId	AND conceptKeyMainConcept.Id = 	@conceptKeyId																									
	                                            INNER JOIN PV.IEConceptKey_Variable conceptKeyVariableMainConcept
                                             ON (conceptKeyVariableMainConcept.IEConceptKeyId = conceptKeyMainConcept.Id)
                                                INNER JOIN PV.Variable MainVariable
                                            On MainVariable.Id = conceptKeyVariableMainConcept.VariableId					
	                                            INNEr JOIN PV.IEConceptKey LinkedKey
                                             ON LinkedKey.ConceptId = linkedConcept.ConceptId	 AND LinkedKey.ConceptId = MainVariable.ConceptId					
	                                            INNER JOIN PV.IEConceptKey_Variable VariableLinkedKeyConcept
                                             ON VariableLinkedKeyConcept.IEConceptKeyId = LinkedKey.Id 
                                             And VariableLinkedKeyConcept.VariableId = conceptKeyVariableMainConcept.VariableId)";
                }

                // Closes the derived table and orders own-concept variables first (except
                // VAR_MAPOBJECT), then VAR_MAPOBJECT, then the rest, then by concept and variable
                // names. LoadIEVariables re-sorts later, so this order mainly decides which
                // duplicate LookupText is kept.
                query += @"         ) as variables
									 ORDER BY (CASE WHEN (variables.ConceptId = @conceptId AND variables.Code != 'VAR_MAPOBJECT') THEN 1
												WHEN variables.Code = 'VAR_MAPOBJECT' THEN 2
												ELSE 3 END), " + SqlQueryService.GetResourceStringFromTarget("ConceptName") + " , " + SqlQueryService.GetResourceStringFromTarget("variables.ResourceId") + " ASC";
            }

            // Returns SQL whose parameters must be bound as LoadIEVariables does.
            return query;
        }

        /// <summary>
        /// Update lookup variable
        /// </summary>
        /// <param name="lookupIEVariableFilter">The lookup variable filter values</param>
        /// <param name="reader">Reader used to get values</param>
        private static LookupIEVariable UpdateLookupVariable(LookupIEVariableFilter lookupIEVariableFilter, DataAccessReaderResult reader)
        {
            // Builds a fresh object per row; LoadIEVariables decides afterwards whether it is
            // kept.
            LookupIEVariable lookupVariable = new LookupIEVariable();
            lookupVariable.Id = reader.GetGuidValue("Id");
            lookupVariable.Name = reader.GetStringValue("VariableName");
            lookupVariable.ConceptId = reader.GetValue<int>("ConceptId");
            // The row's UnitKindCode is converted to a single flag; LoadIEVariables ORs further
            // kinds into it for repeated rows.
            lookupVariable.UnitKinds = EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.List.Unit.UnitKinds>(reader.GetStringValue("UnitKindCode"));
            lookupVariable.TypeKind = (VariableTypeKind)reader.GetValue<int>("VariableTypeKindId");
            lookupVariable.Code = reader.GetStringValue("Code");
            // Only exactly 1 counts as required.
            lookupVariable.IsRequired = reader.GetValue<short>("Required") == 1;
            lookupVariable.IsNaming = reader.GetValue<short>("IsNaming") == 1;
            // A NULL NeedsUnit, possible through the LEFT OUTER JOIN to IEVariable, compares
            // unequal to 1, so it gives false.
            lookupVariable.NeedsUnit = reader.GetNullableValue<short>("NeedsUnit") == 1;
            // In the IE shape this is NULL when ie_variable has no matching key concept; in the
            // concept-based shape every UNION part fills it.
            lookupVariable.VariableConceptId = reader.GetNullableValue<int>("VariableConceptId");

            //Calling concept : variable name, else concept name - variable name
            if (lookupVariable.ConceptId == lookupIEVariableFilter.ConceptId)
            {
                // Variables of the requested concept show their bare name and are never
                // associable, whatever the IsAssociable column holds.
                lookupVariable.LookupText = lookupVariable.Name;
                lookupVariable.IsAssociable = false;
            }
            else
            {
                // Only the IE shape selects keyConceptName, so it must not be read for the
                // concept-based shape.
                if (!lookupIEVariableFilter.IEId.IsNullOrEmpty())
                {
                    if (lookupVariable.VariableConceptId != null)
                    {
                        // Example: keyConceptName "Site" and variable name "Code" give "Site -
                        // Code".
                        lookupVariable.LookupText = reader.GetStringValue("keyConceptName") + " - " + lookupVariable.Name;
                    }
                    else
                    {
                        lookupVariable.LookupText = (reader.GetStringValue("ConceptName")) + " - " + lookupVariable.Name;
                    }
                }
                else
                {
                    lookupVariable.LookupText = (reader.GetStringValue("ConceptName")) + " - " + lookupVariable.Name;
                }

                // 0 is passed as the second argument to GetValue; IsAssociable can be NULL because
                // IEConcept is LEFT OUTER joined in every shape, and any non-zero value makes the
                // variable associable.
                if (reader.GetValue<short>("IsAssociable", 0) == 0)
                {
                    lookupVariable.IsAssociable = false;
                }
                else
                {
                    lookupVariable.IsAssociable = true;
                }
            }

            // Returned without any authorisation; the caller applies IEDalService checks and
            // deduplication.
            return lookupVariable;
        }
    }
}

/*
 * Loads lookup entries for external parties, optionally adding companies and farms, and lists the
 * farm group ids and farm ids the current user may see. LoadExternalThirds validates the filter
 * through LoadExternalThirdsCheckNullParameters, asks LoadExternalThirdsComputeQuery for the SQL
 * text, binds the parameters that text can refer to, and folds the Id-ordered rows into one entry
 * per id. The query builder and the loader branch on the same filter fields (LoadingLevel,
 * FarmGroupId, FarmGroupIds, CompanyId), so a change in one must be mirrored in the other. The two
 * user id loaders open their own connection, read the current user's rights first and pick their
 * joins from that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Third
{
    public partial class LoadThirdService : ServiceBase, ILoadThirdService
    {
        #region Third

        /// <summary>
        /// Chargement des tiers externes
        /// </summary>
        /// <param name="lookupExternalThirdFilter"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        public Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdCollection LoadExternalThirds(Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter lookupExternalThirdFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            // Assigned only once the command is built; every SqlException leaves through the
            // catch, which returns null instead of a partial list.
            Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdCollection collection = null;
            // Entry currently being filled; later rows with the same Id add their kind to it
            // instead of creating a new entry.
            Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThird externalThird;

            Microsoft.Data.SqlClient.SqlCommand sqlCommand = null;
            Microsoft.Data.SqlClient.SqlDataReader sqlDataReader = null;

            // Connection that actually runs the query; it is derived from the caller's connect and
            // handed back to DalHelper.DisposeConnectLocal together with connect in the finally
            // block.
            Progiciel.Data.Connect connectLocal = null;
            string query;

            // True when a non-empty FarmGroupIds list is given; the list then wins over the single
            // FarmGroupId when binding parameters, matching the same flag in the query builder.
            bool isIn = false;

            //check null or empty parameters
            LoadExternalThirdsCheckNullParameters(lookupExternalThirdFilter);

            // Created before any database work so that the rights lookup inside the query builder
            // and the SQL error handler can record violations in it.
            businessResult = new BusinessResult();

            //if no exteraalThirdId => resultSet is empty
            if (lookupExternalThirdFilter.LoadingLevel == Common.LoadingLevel.FullData && lookupExternalThirdFilter.IdsToLoad.Count == 0)
            {
                // FullData loads by id only, so with an empty id list nothing can match and the
                // database is not touched; the none entry is not added on this path even when
                // NeedsNoneLabel is set.
                return new Common.Third.ExternalThird.LookupExternalThirdCollection();
            }

            if (lookupExternalThirdFilter.FarmGroupIds != null && lookupExternalThirdFilter.FarmGroupIds.Any())
            {
                isIn = true;
            }

            // The scope option comes from the caller's connect; Complete is reached only after
            // every row has been read, so any exception disposes the scope uncompleted.
            using (System.Transactions.TransactionScope transactionScopeJournal = Data.TransactionScopeHelper.GetNewTransactionScope(Lanlavik.PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Obtained inside the try so the finally block releases it even when building
                    // the query or running it fails.
                    connectLocal = Lanlavik.PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

                    //query building
                    query = LoadExternalThirdsComputeQuery(lookupExternalThirdFilter, businessResult, connectLocal);

                    // The command text is fixed before parameters are bound; each @name added
                    // below must match a placeholder the builder emits for the same filter, and
                    // @DomainId is always needed because every subquery filters on it.
                    using (sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        //add parameters
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());

                        if (lookupExternalThirdFilter.LoadingLevel == Common.LoadingLevel.FullData)
                        {
                            // Table-valued parameter read by the IN (SELECT Id FROM
                            // @ExternalThirdIds) clause of each of the three subqueries.
                            sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@ExternalThirdIds", lookupExternalThirdFilter.IdsToLoad));
                        }
                        else
                        {
                            if (!lookupExternalThirdFilter.FarmGroupId.IsNullOrEmpty())
                            {
                                // Bound whenever a single farm group is set, although the builder
                                // refers to @FarmGroupId only when FarmGroupIds is empty.
                                sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@FarmGroupId", lookupExternalThirdFilter.FarmGroupId));
                            }

                            if (isIn)
                            {
                                // Used by every farm-group clause of the builder whenever the list
                                // is non-empty.
                                sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupExternalThirdFilter.FarmGroupIds));
                            }

                            if (!lookupExternalThirdFilter.CompanyId.IsNullOrEmpty())
                            {
                                // The builder filters on @CompanyId only when neither a farm group
                                // nor a farm group list is given.
                                sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@CompanyId", lookupExternalThirdFilter.CompanyId));
                            }

                            if (lookupExternalThirdFilter.LoadingLevel == Common.LoadingLevel.WithFilterValue)
                            {
                                // Matched by the LIKE @FilterValue clauses the builder adds at
                                // this loading level; the pattern shape comes from
                                // CreateStartsWithStringParameter.
                                sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupExternalThirdFilter.FilterValue));
                            }
                        }

                        //list to retrun
                        collection = new Common.Third.ExternalThird.LookupExternalThirdCollection();

                        // The placeholder entry created next is never added to the collection;
                        // only entries created when the Id changes are added.
                        using (sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            //Loading
                            externalThird = new Common.Third.ExternalThird.LookupExternalThird();

                            // Each row is one (party, kind) pair because of the outer join on
                            // PV.Third_ThirdKind, so a party with several kinds comes back on
                            // several rows. Consecutive rows with the same Id are merged into one
                            // entry; the query orders the rows by Id, so all rows of a party come
                            // together.
                            while (sqlDataReader.Read())
                            {
                                //if changing of id
                                if (externalThird.Id != Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id"))
                                {
                                    // A new Id starts a new entry whose scalar columns are read
                                    // from this first row; the remaining rows of the same Id only
                                    // contribute their ThirdKindId.
                                    externalThird = new Common.Third.ExternalThird.LookupExternalThird();

                                    externalThird.Id = Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                                    externalThird.Name = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
                                    externalThird.FirstName = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(sqlDataReader, "FirstName");
                                    // The integer kind id is turned into its invariant-culture
                                    // string and read back as a ThirdKinds value by EnumValueOf.
                                    externalThird.ThirdKind = Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<Common.Third.ThirdKinds>((Lanlavik.PV.Common.DalTools.SqlQueryService.GetIntFromDataReader(sqlDataReader, "ThirdKindId").ToString(System.Globalization.CultureInfo.InvariantCulture)));
                                    externalThird.FarmGroupId = Lanlavik.PV.Common.DalTools.SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "FarmGroupId");
                                    externalThird.FarmName = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(sqlDataReader, "FarmName");
                                    externalThird.CompanyId = Lanlavik.PV.Common.DalTools.SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "CompanyId");
                                    externalThird.CompanyName = Lanlavik.PV.Common.DalTools.SqlQueryService.GetStringFromDataReader(sqlDataReader, "CompanyName");
                                    // Read as a small integer, which is why the company and farm
                                    // subqueries cast their constant 1 to smallint.
                                    externalThird.IsVisible = Lanlavik.PV.Common.DalTools.SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsVisible");

                                    collection.Add(externalThird);
                                }
                                else
                                {
                                    // Same party again, so the kinds are combined with a bitwise
                                    // OR; for example rows whose kinds map to flags 1 and 4 leave
                                    // the entry with 5.
                                    externalThird.ThirdKind = externalThird.ThirdKind | Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<Common.Third.ThirdKinds>((Lanlavik.PV.Common.DalTools.SqlQueryService.GetIntFromDataReader(sqlDataReader, "ThirdKindId").ToString(System.Globalization.CultureInfo.InvariantCulture)));
                                }
                            }

                            // Appended after the database rows, so the none entry comes last and
                            // is not part of the Id ordering; it carries the shared
                            // NoneValueGuidId and a localized label from the resources.
                            if (lookupExternalThirdFilter.NeedsNoneLabel)
                            {
                                collection.Add(new Common.Third.ExternalThird.LookupExternalThird() { Id = Common.Lookup.LookupFilterBase.NoneValueGuidId, Name = Common.ResourcesString.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NoneLabel") });
                            }
                        }
                    }

                    // Marks the scope successful only after the reader and command have been
                    // disposed.
                    transactionScopeJournal.Complete();
                }
                catch (Microsoft.Data.SqlClient.SqlException exception)
                {
                    // The handler turns the SQL error into violations in businessResult; callers
                    // must look there, since the return value is null.
                    new ExternalThird.SqlDataExceptionHandlerExternalThird().Analyze(exception, businessResult);
                    return null;
                }
                finally
                {
                    // Runs on every exit from the try, including the null return from the catch,
                    // so the local connection is released inside the transaction scope.
                    Lanlavik.PV.Common.DalTools.DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return collection;
        }

        /// <summary>
        /// Computes query for third's load
        /// </summary>
        /// <param name="lookupExternalThirdFilter"></param>
        /// <param name="businessResult">The business result.</param>
        /// <param name="connectLocal"></param>
        /// <returns></returns>
        private static string LoadExternalThirdsComputeQuery(Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter lookupExternalThirdFilter, BusinessResult businessResult, Progiciel.Data.Connect connectLocal)
        {
            string query = null;

            // Holds the kind values placed inside an IN (...) clause; stays empty when ThirdKinds
            // is None, which turns the kind filter off.
            string condition = "";
            // Kind filter clause; despite its name it is appended to the external party, company
            // and farm subqueries alike.
            string conditionCompany;

            bool isIn = false;

            // The rights are read through the connection that will run the query, with
            // businessResult passed along.
            var functionManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(connectLocal, businessResult, false);

            // These two right checks only decide which farm-group clause goes on the external
            // party subquery; they play no part in the FullData path or the company scope.
            bool canUseFarmGroup = !Lanlavik.PV.Common.Right.FunctionManagerServerHelper.IsRightTypeNone(functionManager, "22");
            bool canUseCompany = !Lanlavik.PV.Common.Right.FunctionManagerServerHelper.IsRightTypeNone(functionManager, "23");

            //Third kinds
            if (lookupExternalThirdFilter.ThirdKinds != PV.Common.Third.ThirdKinds.None)
            {
                condition = Lanlavik.PV.Common.EnumHelperPV.StringValuesOf<Common.Third.ThirdKinds>(lookupExternalThirdFilter.ThirdKinds, true);
            }

            // Same list test as in LoadExternalThirds; both must agree so that @FarmGroupIds is
            // bound exactly when the text refers to it.
            if (lookupExternalThirdFilter.FarmGroupIds.IsNotNullOrEmpty())
            {
                isIn = true;
            }

            // External party subquery: one row per party and kind (or one row with a NULL kind
            // when the party has none), the farm group name taken from one of its farms, the
            // company name looked up by id, and every table limited to @DomainId.
            string BaseQuery = @"SELECT PV.ExternalThird.ExternalThirdId as Id,
                                            PV.Third.Name as Name,
                                            PV.Third.FirstName as FirstName,
                                            PV.Third_ThirdKind.ThirdKindId,
                                            PV.ExternalThird.IsVisible as IsVisible,
                                            PV.ExternalThird.FarmGroupId as FarmGroupId,
                                            (SELECT TOP 1 PV.Third.Name
                                                        FROM PV.Farm
                                                        JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId
                                                        WHERE PV.Farm.FarmGroupId = PV.ExternalThird.FarmGroupId
                                                        AND PV.Farm.DomainId = @DomainId
                                                        AND PV.Third.DomainId = @DomainId
                                                    ) as FarmName,
                                             PV.ExternalThird.CompanyId as CompanyId,
                                             (SELECT PV.Third.Name
                                                        FROM PV.Third
                                                        WHERE PV.Third.Id =  PV.ExternalThird.CompanyId
                                                        AND PV.Third.DomainId = @DomainId
                                                    ) as CompanyName
                                          FROM PV.ExternalThird
                                          INNER JOIN PV.Third ON (PV.Third.Id = PV.ExternalThird.ExternalThirdId)
                                          LEFT OUTER JOIN PV.Third_ThirdKind ON PV.Third.Id = PV.Third_ThirdKind.ThirdId
                                          WHERE PV.Third.DomainId = @DomainId
                                          AND PV.ExternalThird.DomainId = @DomainId ";

            // Company subquery shaped like the external party rows so the UNION lines up column by
            // column: its own id doubles as CompanyId, its name as CompanyName, with a constant
            // visible flag and no farm data.
            string CompanyQuery = @"SELECT PV.Company.CompanyId as Id,
                                        PV.Third.Name as Name,
                                        PV.Third.FirstName as FirstName,
                                        PV.Third_ThirdKind.ThirdKindId,
                                        CAST(1 as smallint) as IsVisible,
                                        NULL as FarmGroupId,
                                        NULL as FarmName,
                                        PV.Company.CompanyId as CompanyId,
                                        PV.Third.Name as CompanyName
                                     FROM PV.Company
                                     INNER JOIN PV.Third ON (PV.Third.Id = PV.Company.CompanyId)
                                     LEFT OUTER JOIN PV.Third_ThirdKind ON PV.Third.Id = PV.Third_ThirdKind.ThirdId
                                     WHERE PV.Third.DomainId = @DomainId
                                     AND PV.Company.DomainId = @DomainId ";

            // Farm subquery shaped the same way: the farm's name doubles as FarmName, its group is
            // kept and the company columns are NULL. Column count and order must stay equal in all
            // three strings or the UNION fails.
            string FarmQuery = @"SELECT PV.Farm.FarmId as Id,
                                        PV.Third.Name as Name,
                                        PV.Third.FirstName as FirstName,
                                        PV.Third_ThirdKind.ThirdKindId,
                                        CAST(1 as smallint) as IsVisible,
                                        PV.Farm.FarmGroupId as FarmGroupId,
                                        PV.Third.Name as FarmName,
                                        NULL as CompanyId,
                                        NULL as CompanyName
                                     FROM PV.Farm
                                     INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId
                                     LEFT OUTER JOIN PV.Third_ThirdKind ON PV.Third.Id = PV.Third_ThirdKind.ThirdId
                                     WHERE PV.Farm.DomainId = @DomainId";

            if (!string.IsNullOrEmpty(condition))
            {
                // Because the kind table is outer-joined, a party with no kind has a NULL
                // ThirdKindId, which never satisfies IN, so such parties drop out whenever a kind
                // filter is set.
                conditionCompany = " AND PV.Third_ThirdKind.ThirdKindId IN ( " + condition + " )";
            }
            else
            {
                conditionCompany = "";
            }

            if (lookupExternalThirdFilter.LoadingLevel == Common.LoadingLevel.FullData)
            {
                // FullData skips the farm group, company, spreading unit and name filters: each
                // subquery is limited to the requested ids plus the kind filter.
                BaseQuery += conditionCompany + @" AND PV.ExternalThird.ExternalThirdId IN (SELECT Id FROM @ExternalThirdIds)";
                CompanyQuery += conditionCompany + @" AND PV.Company.CompanyId IN (SELECT Id FROM @ExternalThirdIds)";
                FarmQuery += conditionCompany + @" AND PV.Farm.FarmId IN (SELECT Id FROM @ExternalThirdIds)";
            }
            else
            {
                //filter on farmgroup
                if (!lookupExternalThirdFilter.FarmGroupId.IsNullOrEmpty() || isIn)
                {
                    // Rights matrix for the external party subquery: both rights give parties of
                    // the farm group(s) or of the company owning them; canUseFarmGroup alone gives
                    // parties of the owning company; canUseCompany alone gives parties of the farm
                    // group(s); neither adds no clause here and clears the kind filter.
                    if (canUseFarmGroup)
                    {
                        if (canUseCompany)
                        {
                            BaseQuery += conditionCompany;
                            if (isIn)
                            {
                                // List form of the clause: parties attached to any listed farm
                                // group, or to a company that owns one of them.
                                BaseQuery += @" AND ((PV.ExternalThird.FarmGroupId IN (SELECT Id FROM @FarmGroupIds))
                                                              OR (PV.ExternalThird.CompanyId IN (SELECT PV.FarmGroup.CompanyId 
                                                                                                 FROM PV.FarmGroup 
                                                                                                 WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)
                                                                                                 AND PV.FarmGroup.DomainId = @DomainId)))";
                            }
                            else
                            {
                                BaseQuery += @" AND ((PV.ExternalThird.FarmGroupId = @FarmGroupId)
                                                              OR (PV.ExternalThird.CompanyId IN (SELECT PV.FarmGroup.CompanyId 
                                                                                                 FROM PV.FarmGroup 
                                                                                                 WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                                                 AND PV.FarmGroup.DomainId = @DomainId)))";
                            }
                        }
                        else
                        {
                            BaseQuery += conditionCompany;
                            if (isIn)
                            {
                                BaseQuery += @" AND (PV.ExternalThird.CompanyId IN (SELECT PV.FarmGroup.CompanyId 
                                                                                             FROM PV.FarmGroup 
                                                                                             WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)
                                                                                             AND PV.FarmGroup.DomainId = @DomainId))";
                            }
                            else
                            {
                                BaseQuery += @" AND (PV.ExternalThird.CompanyId IN (SELECT PV.FarmGroup.CompanyId 
                                                                                             FROM PV.FarmGroup 
                                                                                             WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                                             AND PV.FarmGroup.DomainId = @DomainId))";
                            }
                        }
                    }
                    else
                    {
                        if (canUseCompany)
                        {
                            BaseQuery += conditionCompany;
                            if (isIn)
                            {
                                BaseQuery += @" AND (PV.ExternalThird.FarmGroupId IN (SELECT Id FROM @FarmGroupIds))";
                            }
                            else
                            {
                                BaseQuery += @" AND (PV.ExternalThird.FarmGroupId = @FarmGroupId)";
                            }
                        }
                        else
                        {
                            // Clearing the kind filter here means that, with neither right, no
                            // kind filter reaches the company and farm subqueries appended below
                            // either.
                            conditionCompany = "";
                        }
                    }

                    // The company and farm subqueries are scoped to the farm group(s) whatever the
                    // rights: the companies owning them and the farms inside them.
                    CompanyQuery += conditionCompany;
                    FarmQuery += conditionCompany;

                    if (isIn)
                    {
                        CompanyQuery += @" AND (PV.Company.CompanyId IN (SELECT PV.FarmGroup.CompanyId 
                                                                         FROM PV.FarmGroup 
                                                                         WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)
                                                                         AND PV.FarmGroup.DomainId = @DomainId))";
                        FarmQuery += " AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";

                    }
                    else
                    {
                        CompanyQuery += @" AND (PV.Company.CompanyId IN (SELECT PV.FarmGroup.CompanyId 
                                                                         FROM PV.FarmGroup 
                                                                         WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                         AND PV.FarmGroup.DomainId = @DomainId))";
                        FarmQuery += " AND PV.Farm.FarmGroupId = @FarmGroupId";

                    }
                }

                // Company scope applies only when no farm group form is set, so it never combines
                // with the block above; for example CompanyId X alone gives parties of X, X
                // itself, and the farms in X's farm groups.
                if (lookupExternalThirdFilter.FarmGroupId.IsNullOrEmpty() && !isIn && !lookupExternalThirdFilter.CompanyId.IsNullOrEmpty())
                {
                    BaseQuery += conditionCompany + @" AND (PV.ExternalThird.CompanyId = @CompanyId)";
                    CompanyQuery += conditionCompany + @" AND (PV.Company.CompanyId = @CompanyId)";
                    FarmQuery += conditionCompany + @" AND (PV.Farm.FarmGroupId IN (SELECT PV.FarmGroup.Id 
                                                                                                 FROM PV.FarmGroup 
                                                                                                 WHERE PV.FarmGroup.CompanyId = @CompanyId
                                                                                                 AND PV.FarmGroup.DomainId = @DomainId))";
                }

                //Filtered
                if (lookupExternalThirdFilter.IsUsedSpreadingUnitOnly)
                {
                    // Only the external party subquery is narrowed: it keeps parties referenced as
                    // LandLenderId by a spreading unit of the domain, while companies and farms
                    // are unaffected.
                    BaseQuery += @" AND EXISTS 
                                            (
                                                SELECT 1 
                                                FROM PV.SpreadingUnit 
                                                WHERE PV.SpreadingUnit.DomainId = @DomainId
                                                AND PV.SpreadingUnit.LandLenderId = PV.ExternalThird.ExternalThirdId )";
                }

                if (lookupExternalThirdFilter.LoadingLevel == Common.LoadingLevel.WithFilterValue)
                {
                    // Each subquery gets the same name filter, since all three expose
                    // PV.Third.Name, with the GetCollate text appended directly after its LIKE.
                    BaseQuery += " AND PV.Third.Name LIKE @FilterValue ";
                    BaseQuery += PV.Common.DalTools.SqlQueryService.GetCollate();

                    CompanyQuery += " AND PV.Third.Name LIKE @FilterValue";
                    CompanyQuery += PV.Common.DalTools.SqlQueryService.GetCollate();

                    FarmQuery += " AND PV.Third.Name LIKE @FilterValue";
                    FarmQuery += PV.Common.DalTools.SqlQueryService.GetCollate();
                }
            }

            // The external party subquery is always part of the result; company and farm rows are
            // added only when the filter asks for them.
            query = BaseQuery;

            if (lookupExternalThirdFilter.IsCompanyIncluded)
            {
                // UNION rather than UNION ALL, so rows identical in every column come back only
                // once.
                query = query + " UNION " + CompanyQuery;
            }
            if (lookupExternalThirdFilter.IsFarmIncluded)
            {
                query = query + " UNION " + FarmQuery;
            }

            // Placed after the last UNION member, so it sorts the combined result rather than one
            // subquery; without it the merge loop in LoadExternalThirds could split one party into
            // several entries.
            query += " ORDER BY Id;";

            return query;
        }

        /// <summary>
        /// Loads the external thirds_ check null parameters.
        /// </summary>
        /// <param name="lookupExternalThirdFilter">The lookup external third filter.</param>
        private static void LoadExternalThirdsCheckNullParameters(Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter lookupExternalThirdFilter)
        {
            // Throws for a missing filter before any of its fields is read.
            ParameterHelper.CheckNullParameter(lookupExternalThirdFilter, "lookupExternalThirdFilter");

            // Only one scope field is checked, chosen in this order: FullData needs IdsToLoad;
            // otherwise a non-empty FarmGroupIds list is enough; otherwise, when no CompanyId is
            // set, FarmGroupId is checked. A CompanyId on its own therefore passes without a farm
            // group.
            if (lookupExternalThirdFilter.LoadingLevel == Common.LoadingLevel.FullData)
            {
                ParameterHelper.CheckNullParameter(lookupExternalThirdFilter.IdsToLoad, "externalThirdIds");
            }
            else if (lookupExternalThirdFilter.FarmGroupIds != null && lookupExternalThirdFilter.FarmGroupIds.Any())
            {

                ParameterHelper.CheckNullParameter(lookupExternalThirdFilter.FarmGroupIds, "FarmGroupIds");
            }
            else if (lookupExternalThirdFilter.CompanyId.IsNullOrEmpty())
            {
                ParameterHelper.CheckNullParameter(lookupExternalThirdFilter.FarmGroupId, "FarmGroupId");
            }

            // Checked apart from the scope rules above, because the LIKE parameter is built from
            // FilterValue at this level.
            if (lookupExternalThirdFilter.LoadingLevel == Common.LoadingLevel.WithFilterValue)
            {
                ParameterHelper.CheckNullParameter(lookupExternalThirdFilter.FilterValue, "FilterValue");
            }
        }

        /// <summary>
        /// Loads the Ids of the current user's farm groups
        /// </summary>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public List<Guid> LoadCurrentUserFarmGroupIds(out BusinessResult businessResult)
        {
            // Stays null on every error path; an empty list means the query ran and matched
            // nothing.
            List<Guid> userFarmGroupIds = null;
            string query;

            businessResult = new BusinessResult();

            short allFarmGroupRightValue;
            Common.MoralThirdKind attachedMoralThirdKind;

            //connect creation
            using (Progiciel.Data.Connect connectLocal = new Progiciel.Data.Connect())
            {
                // Uses its own connection rather than a caller's, with no transaction scope; the
                // using block disposes it on every exit.
                connectLocal.Open();

                try
                {
                    //Query building
                    query = @"SELECT PV.FarmGroup.Id as FarmGroupId
                                              FROM PV.FarmGroup ";

                    // Read before the joins are chosen because the value decides between the
                    // attached-kind joins and the Third_FarmGroup link; any violation stops the
                    // method with null.
                    allFarmGroupRightValue = Common.Right.ComputeRightDalService.GetCurrentThirdHasAllFarmGroupRightsValue(connectLocal, businessResult);
                    if (businessResult.HasViolations())
                    {
                        return null;
                    }

                    // Value 1 picks joins by the kind of moral party the current user is attached
                    // to; any other value falls back to farm groups linked to the user's party
                    // through Third_FarmGroup.
                    if (allFarmGroupRightValue == 1)
                    {
                        attachedMoralThirdKind = Common.Right.ComputeRightDalService.GetCurrentUserAttachedMoralThirdKind(connectLocal, businessResult);
                        if (businessResult.HasViolations())
                        {
                            return null;
                        }

                        switch (attachedMoralThirdKind)
                        {
                            case Common.MoralThirdKind.Distributer:
                                // Farm groups whose company has a company labor entry tied to a
                                // party of the current user.
                                query += @" INNER JOIN PV.CompanyLabor ON (PV.CompanyLabor.CompanyId = PV.FarmGroup.CompanyId AND PV.CompanyLabor.DomainId = PV.FarmGroup.DomainId)
                                                        INNER JOIN PV.Third ON (PV.Third.Id = PV.CompanyLabor.CompanyLaborId AND PV.Third.DomainId = PV.CompanyLabor.DomainId)
                                                        WHERE PV.FarmGroup.DomainId = @DomainId                                                                
                                                        AND PV.Third.UserId = @UserId ";
                                break;
                            case Common.MoralThirdKind.Company:
                                // No user filter here: every farm group whose company exists in
                                // the domain is returned.
                                query += @" INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.FarmGroup.CompanyId AND PV.Company.DomainId = PV.FarmGroup.DomainId)
                                                        WHERE PV.FarmGroup.DomainId = @DomainId ";
                                break;
                            case Common.MoralThirdKind.Farm:
                                // Farm groups with a farm labor entry tied to a party of the
                                // current user.
                                query += @" INNER JOIN PV.FarmLabor ON (PV.FarmGroup.Id = PV.FarmLabor.FarmGroupId AND PV.FarmGroup.DomainId = PV.FarmLabor.DomainId)
                                                        INNER JOIN PV.Third ON (PV.Third.Id = PV.FarmLabor.FarmLaborId AND PV.Third.DomainId = PV.FarmLabor.DomainId)
                                                        WHERE PV.FarmGroup.DomainId = @DomainId                                                                
                                                        AND PV.Third.UserId = @UserId ";
                                break;
                        }
                    }
                    else
                    {
                        // Farm groups linked to a party of the current user through
                        // Third_FarmGroup.
                        query += @" INNER JOIN PV.Third_FarmGroup ON (PV.Third_FarmGroup.FarmGroupId = PV.FarmGroup.Id AND PV.Third_FarmGroup.DomainId = PV.FarmGroup.DomainId)
                                                INNER JOIN PV.Third ON (PV.Third.Id = PV.Third_FarmGroup.ThirdId AND PV.Third.DomainId = PV.Third_FarmGroup.DomainId)
                                                WHERE PV.FarmGroup.DomainId = @DomainId                                                        
                                                AND PV.Third.UserId = @UserId ";
                    }

                    query += ";";

                    //execution
                    using (Microsoft.Data.SqlClient.SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        // @DomainId and @UserId are bound in every case, though the Company branch
                        // does not refer to @UserId.
                        sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateCurrentUserIdParameter());

                        using (Microsoft.Data.SqlClient.SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            userFarmGroupIds = new List<Guid>();

                            //loading
                            while (sqlDataReader.Read())
                            {
                                userFarmGroupIds.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(sqlDataReader, "FarmGroupId"));
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException exception)
                {
                    // Closed before the handler runs; the using block still disposes it
                    // afterwards.
                    connectLocal.Close();
                    // The farm group handler turns the SQL error into violations in
                    // businessResult.
                    new Farm.SqlDataExceptionHandlerFarmGroup().Analyze(exception, businessResult);
                    return null;
                }
            }

            return userFarmGroupIds;
        }

        /// <summary>
        /// Loads the Ids of the current user's farms
        /// </summary>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public List<Guid> LoadCurrentUserFarmIds(out BusinessResult businessResult)
        {
            List<Guid> userFarmIds = null;
            string query;

            businessResult = new BusinessResult();

            short allFarmGroupRightValue;
            Common.MoralThirdKind attachedMoralThirdKind;

            //connect creation
            using (Progiciel.Data.Connect connectLocal = new Progiciel.Data.Connect())
            {
                connectLocal.Open();

                try
                {
                    // Same right lookup as in LoadCurrentUserFarmGroupIds, done before the query
                    // text is built.
                    allFarmGroupRightValue = Common.Right.ComputeRightDalService.GetCurrentThirdHasAllFarmGroupRightsValue(connectLocal, businessResult);
                    if (businessResult.HasViolations())
                    {
                        return null;
                    }

                    //query building
                    query = @" SELECT PV.Farm.FarmId as FarmId
                                              FROM PV.Farm 
                                              INNER JOIN PV.FarmGroup ON (PV.Farm.FarmGroupId = PV.FarmGroup.Id AND PV.FarmGroup.DomainId = PV.Farm.DomainId) ";
                    // Farms are reached through their farm group, so each branch repeats the farm
                    // group rules: attached-kind joins for value 1, Third_FarmGroup otherwise,
                    // each limited to @DomainId on PV.Farm.
                    if (allFarmGroupRightValue == 1)
                    {
                        attachedMoralThirdKind = Common.Right.ComputeRightDalService.GetCurrentUserAttachedMoralThirdKind(connectLocal, businessResult);
                        if (businessResult.HasViolations())
                        {
                            return null;
                        }

                        switch (attachedMoralThirdKind)
                        {
                            case Common.MoralThirdKind.Distributer:
                                // Farms in groups whose company has a company labor entry tied to
                                // a party of the current user.
                                query += @" INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.FarmGroup.CompanyId AND PV.Company.DomainId = PV.FarmGroup.DomainId)
                                                       INNER JOIN PV.CompanyLabor ON (PV.CompanyLabor.CompanyId = PV.Company.CompanyId AND PV.CompanyLabor.DomainId = PV.Company.DomainId)
                                                       INNER JOIN PV.Third ON (PV.Third.Id = PV.CompanyLabor.CompanyLaborId AND PV.Third.DomainId = PV.CompanyLabor.DomainId)
                                                       WHERE PV.Third.UserId = @UserId
                                                       AND PV.Farm.DomainId = @DomainId ";
                                break;
                            case Common.MoralThirdKind.Company:
                                // No user filter: every farm whose group belongs to a company in
                                // the domain.
                                query += @" INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.FarmGroup.CompanyId AND PV.Company.DomainId = PV.FarmGroup.DomainId)
                                                       WHERE PV.Farm.DomainId = @DomainId ";
                                break;
                            case Common.MoralThirdKind.Farm:
                                // Farms in groups with a farm labor entry tied to a party of the
                                // current user.
                                query += @" INNER JOIN PV.FarmLabor ON (PV.FarmLabor.FarmGroupId = PV.FarmGroup.Id AND PV.FarmGroup.DomainId = PV.FarmLabor.DomainId)
                                                       INNER JOIN PV.Third ON (PV.Third.Id = PV.FarmLabor.FarmLaborId AND PV.Third.DomainId = PV.FarmLabor.DomainId)
                                                       WHERE PV.Third.UserId = @UserId
                                                       AND PV.Farm.DomainId = @DomainId ";
                                break;
                        }
                    }
                    else
                    {
                        // Farms whose group is linked to a party of the current user through
                        // Third_FarmGroup.
                        query += @" INNER JOIN PV.Third_FarmGroup ON (PV.Third_FarmGroup.FarmGroupId = PV.Farm.FarmGroupId AND PV.Third_FarmGroup.DomainId = PV.Farm.DomainId)
                                                   INNER JOIN PV.Third ON (PV.Third.Id = PV.Third_FarmGroup.ThirdId AND PV.Third.DomainId = PV.Farm.DomainId)
                                                   WHERE PV.Third.UserId = @UserId
                                                   AND PV.Farm.DomainId = @DomainId ";
                    }

                    //execution
                    using (Microsoft.Data.SqlClient.SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateCurrentUserIdParameter());

                        using (Microsoft.Data.SqlClient.SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            userFarmIds = new List<Guid>();

                            //loading
                            while (sqlDataReader.Read())
                            {
                                // One id per joined row, in the order the database returns them,
                                // since no ORDER BY is applied.
                                userFarmIds.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(sqlDataReader, "FarmId"));
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException exception)
                {
                    // Same error path as for farm groups, but the farm handler analyzes the
                    // exception.
                    connectLocal.Close();
                    new Farm.SqlDataExceptionHandlerFarm().Analyze(exception, businessResult);
                    return null;
                }
            }

            return userFarmIds;
        }

        #endregion
    }
}

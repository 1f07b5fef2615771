/*
 * Loads the lookup lists behind the supply screens from SQL Server: supply categories and kinds,
 * risk and safety phrases, supplies, treatment kinds, phyto use supports and targets, fertilizer
 * types, nitrogen kinds, active substances, vegetative stages and fertilizer materials. Most
 * loaders build a SQL string piece by piece from a filter, bind the parameters that the chosen
 * pieces mention, read each row into a lookup object, and turn a SqlException into violations in a
 * BusinessResult instead of throwing. LoadSupplies is the central path. It narrows the filter by
 * the user's rights, asks the per-category services for subqueries joined by UNION, runs that
 * query, then prunes and enriches the rows with units, phyto and fertilizer details and stock.
 * Domain ids are bound either as the user's domain or as the referential (Lanlavik) domain,
 * depending on DataKinds. Transaction scopes and data access sessions are completed only when the
 * result holds no violations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Economic.Supply.QueryBuilder;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Engine.Economic.Action;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.Action;
using System.Globalization;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using DataAccessSession = Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Service de chargement des appros
    /// </summary>
    public class LoadSupplyService : ServiceBase, ILoadSupplyService
    {
        #region LoadSupplyCategories

        /// <summary>
        /// Chargement des catégories d'appros
        /// </summary>
        /// <param name="lookupSupplyCategoryFilter">Filtre permettant de spécifier le type de chargement</param>
        /// <param name="businessResult">Résultat de l'opération de chargement</param>
        /// <returns>Collection de LookupSupplyCategory</returns>
        public LookupSupplyCategoryCollection LoadSupplyCategories(LookupSupplyCategoryFilter lookupSupplyCategoryFilter, out BusinessResult businessResult)
        {
            // The filter is checked before anything else because every later step reads its
            // SupplyCategories and SupplyKinds flags. The same filter is then reused to build the
            // kind filter passed to LoadSupplyKinds.
            ParameterHelper.CheckNullParameter(lookupSupplyCategoryFilter, "lookupSupplyCategoryFilter");

            businessResult = new BusinessResult();
            // Stays null on the SQL error path and on a failed kind load, so callers must test
            // businessResult rather than expect an empty collection in those cases.
            LookupSupplyCategoryCollection lookupSupplyCategories = null;
            using (Connect connect = new Connect())
            {
                connect.Open();
                bool hasResourceString;
                // GetResourceStringJoin returns the join that brings in translated text under the
                // alias SupplyCategoryRS. When hasResourceString is true, the query below also
                // reads a SupplyCategoryRS_fr alias, so that flag decides which form of the Name
                // expression is valid.
                string resourceStringJoin = SqlQueryService.GetResourceStringJoin("PV_System.SupplyCategory", "SupplyCategoryRS", out hasResourceString);
                string query = @"SELECT
                                                PV_System.SupplyCategory.Id AS Id, ";
                // ISNULL takes the text in the current language and falls back to the _fr row when
                // that text is missing. Without the flag only the single alias is read, so naming
                // the _fr alias there would break the query.
                if (hasResourceString)
                {
                    query += "ISNULL(SupplyCategoryRS.Text,SupplyCategoryRS_fr.Text) ";
                }
                else
                {
                    query += "SupplyCategoryRS.Text ";
                }
                query += @" as Name  
                                                FROM PV_System.SupplyCategory " + resourceStringJoin + " WHERE PV_System.SupplyCategory.DomainId = @DomainId";

                // None means no restriction, so every category of the referential domain is
                // returned. Otherwise StringValuesOf turns the set flags into a comma-separated
                // list that is inlined into the IN clause. With two flags set, the clause lists
                // both of their values.
                if (lookupSupplyCategoryFilter.SupplyCategories != SupplyCategories.None)
                {
                    query += " AND PV_System.SupplyCategory.Id IN (" + EnumHelperPV.StringValuesOf(lookupSupplyCategoryFilter.SupplyCategories) + ")";
                }
                // Sorting uses the Name alias from the SELECT list, so categories come back
                // ordered by their translated text.
                query += " ORDER BY Name;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // The query reads @DomainId, and this helper binds the referential domain
                        // under that name. Categories are therefore read from the referential
                        // domain, not from the user's domain.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            // The collection is created only once the reader is open. An empty
                            // result set therefore yields an empty collection, while a
                            // SqlException leaves it null.
                            lookupSupplyCategories = new LookupSupplyCategoryCollection();

                            while (dataReader.Read())
                            {
                                LookupSupplyCategory lookupSupplyCategory = new LookupSupplyCategory();
                                lookupSupplyCategory.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                lookupSupplyCategory.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                lookupSupplyCategories.Add(lookupSupplyCategory);
                            }
                        }
                    }
                    // Kinds are asked for with the same category and kind flags and
                    // LoadingLevel.All, so every kind matching the caller's flags is available to
                    // be attached to its category below.
                    LookupSupplyKindFilter lookupSupplyKindFilter = new LookupSupplyKindFilter
                    {
                        SupplyCategories = lookupSupplyCategoryFilter.SupplyCategories,
                        SupplyKinds = lookupSupplyCategoryFilter.SupplyKinds,
                        LoadingLevel = LoadingLevel.All
                    };

                    BusinessResult subBusinessResult;
                    // LoadSupplyKinds opens its own Connect. It runs while this method's
                    // connection is still open and has its own error handling, which reports
                    // through subBusinessResult.
                    LookupSupplyKindCollection lookupSupplyKinds = this.LoadSupplyKinds(lookupSupplyKindFilter, out subBusinessResult);

                    // A failed kind load makes the whole call fail. Its violations are copied into
                    // businessResult and the categories already read are dropped by returning
                    // null.
                    if (subBusinessResult.HasViolations())
                    {
                        businessResult.Merge(subBusinessResult);
                        return null;
                    }

                    // Each category gets the kinds whose SupplyCategoryId equals its Id. A kind
                    // that matched the kind flags but belongs to a category not read above is
                    // attached to nothing. A category with no matching kind gets an empty list
                    // from FindAll.
                    foreach (LookupSupplyCategory supplycategory in lookupSupplyCategories)
                    {
                        supplycategory.SupplyKinds = lookupSupplyKinds.FindAll(item => item.SupplyCategoryId == supplycategory.Id);
                    }
                }
                catch (SqlException exception)
                {
                    // SqlDataExceptionHandlerSupply records the SQL error as violations. Null is
                    // returned so the caller does not use a half-filled collection.
                    new SqlDataExceptionHandlerSupply().Analyze(exception, businessResult);
                    return null;
                }
            }

            return lookupSupplyCategories;
        }

        #endregion LoadSupplyCategories

        #region LoadSupplyKinds

        /// <summary>
        /// Chargement des sous-catégories d'appros
        /// </summary>
        /// <param name="lookupSupplyKindFilter">Filtre permettant de spécifier le type de chargement</param>
        /// <param name="businessResult">Résultat de l'opération de chargement</param>
        /// <returns>Collection de LookupSupplyKind</returns>
        public LookupSupplyKindCollection LoadSupplyKinds(LookupSupplyKindFilter lookupSupplyKindFilter, out BusinessResult businessResult)
        {
            // The out parameter is assigned first, so businessResult exists even if one of the
            // checks below stops the method.
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(lookupSupplyKindFilter, "lookupSupplyKindFilter");
            // LoadingLevel drives every branch of the WHERE clause built below, so it is validated
            // along with the filter itself.
            ParameterHelper.CheckNullParameter(lookupSupplyKindFilter.LoadingLevel, "lookupSupplyKindFilter.LoadingLevel");

            // IdList needs IdsToLoad, because that list is bound later as the @SupplyKindIds table
            // parameter that the IN subquery reads.
            if (lookupSupplyKindFilter.LoadingLevel == LoadingLevel.IdList)
            {
                ParameterHelper.CheckNullParameter(lookupSupplyKindFilter.IdsToLoad, "lookupSupplyKindFilter.IdsToLoad");
            }

            // Stays null when a SqlException is caught. On success it holds the kinds, possibly
            // none.
            LookupSupplyKindCollection lookupSupplyKinds = null;

            using (Connect connect = new Connect())
            {
                connect.Open();
                bool hasResourceString;
                // This is the same resource-join pattern as for categories, here with the
                // SupplyKindRS alias and its _fr fallback.
                string resourceStringJoin = SqlQueryService.GetResourceStringJoin("PV_System.SupplyKind", "SupplyKindRS", out hasResourceString);
                string query = @"
SELECT
    PV_System.SupplyKind.Id,
    PV_System.SupplyKind.SupplyCategoryId,";
                if (hasResourceString)
                {
                    query += "ISNULL(SupplyKindRS.Text,SupplyKindRS_fr.Text) ";
                }
                else
                {
                    query += "SupplyKindRS.Text ";
                }

                // The INNER JOIN to PV.SupplyKind_Image drops any kind that has no image row in
                // the same domain. The LEFT JOIN to PV_System.DefaultUrl keeps kinds without a
                // URL, and for those WebAddress reads as null.
                query += @" as Name, 
    PV.SupplyKind_Image.ImageId,
    PV_System.SupplyKind.ComponentDataUnitId,
    PV_System.DefaultUrl.WebAddress
FROM PV_System.SupplyKind
INNER JOIN PV.SupplyKind_Image ON (PV.SupplyKind_Image.SupplyKindId = PV_System.SupplyKind.Id
                                    AND PV.SupplyKind_Image.DomainId = PV_System.SupplyKind.DomainId)
LEFT JOIN PV_System.DefaultUrl ON (PV_System.SupplyKind.DefaultUrlId = PV_System.DefaultUrl.Id
                                    AND PV_System.SupplyKind.DomainId = PV_System.DefaultUrl.DomainId) " + resourceStringJoin +
@"
WHERE PV_System.SupplyKind.DomainId = @LanlavikDomainId";

                // Category and kind flags filter the rows only for All and FilterValue. IdList
                // relies on the id table instead, and any other level adds no flag condition.
                if (lookupSupplyKindFilter.LoadingLevel == LoadingLevel.All || lookupSupplyKindFilter.LoadingLevel == LoadingLevel.FilterValue)
                {
                    SupplyCategories categories = lookupSupplyKindFilter.SupplyCategories;
                    // MasterEnumValuesOf gives the categories that own the requested kinds, and
                    // each one is cleared from the category set. When the caller asks for both a
                    // category and one of its kinds, only that kind is returned. For example,
                    // asking for the Phyto category plus one Phyto kind removes Phyto from
                    // categories, and the query keeps just that kind.
                    foreach (SupplyCategories category in EnumHelperPV.MasterEnumValuesOf<SupplyCategories, SupplyKinds>(lookupSupplyKindFilter.SupplyKinds))
                    {
                        categories &= ~category;
                    }

                    // Both condition strings are built up front. Only those whose flag set is
                    // non-empty are appended below, so an empty IN list is never emitted.
                    string condCategories = "PV_System.SupplyKind.SupplyCategoryId IN (" + EnumHelperPV.StringValuesOf(categories) + ")";
                    string condKinds = "PV_System.SupplyKind.Id IN (" + EnumHelperPV.StringValuesOf(lookupSupplyKindFilter.SupplyKinds) + ")";

                    // When both a category set and a kind set remain, a row matching either is
                    // kept. When only one remains, that condition alone applies. When neither
                    // remains, the query has no category or kind restriction.
                    if (categories != SupplyCategories.None && lookupSupplyKindFilter.SupplyKinds != SupplyKinds.None)
                    {
                        query += " AND (" + condCategories + " OR " + condKinds + ")";
                    }
                    else if (categories != SupplyCategories.None)
                    {
                        query += " AND " + condCategories;
                    }
                    else if (lookupSupplyKindFilter.SupplyKinds != SupplyKinds.None)
                    {
                        query += " AND " + condKinds;
                    }
                }
                // The id list restriction is added on top of the domain filter and of any "used"
                // tests below.
                if (lookupSupplyKindFilter.LoadingLevel == LoadingLevel.IdList)
                {
                    query += @" AND PV_System.SupplyKind.Id IN ( SELECT Id FROM @SupplyKindIds )";
                }
                // When any of the four "only used" flags is set, their EXISTS tests are grouped in
                // one parenthesis, which is closed at the end. Inside the group they are ORed
                // together, and the group is ANDed with the earlier conditions.
                if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInFertilizer || lookupSupplyKindFilter.OnlyUsedSupplyKindsInPhyto ||
                    lookupSupplyKindFilter.OnlyUsedSupplyKindsInOtherSupply || lookupSupplyKindFilter.OnlyUsedSupplyKindsInSeed)
                {
                    query += @" AND (";
                }
                if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInFertilizer)
                {
                    // The fertilizer test keeps a kind only if a supply of that kind in the user's
                    // domain (@DomainId) is a fertilizer. That fertilizer must be common to all
                    // farm groups (FarmGroupId null) or, when farm groups are given, belong to one
                    // of them.
                    query += @" ( EXISTS (
                                                                SELECT 1
                                                                FROM PV.Supply INNER JOIN PV.Fertilizer ON PV.Fertilizer.FertilizerId = PV.Supply.Id
                                                                WHERE PV.Supply.SupplyKindId = PV_System.SupplyKind.Id AND
                                                                      PV.Supply.DomainId = @DomainId ";
                    query += " AND (PV.Fertilizer.FarmGroupId IS NULL";

                    // Without farm group ids, only fertilizers whose FarmGroupId is null make a
                    // kind count as used.
                    if (lookupSupplyKindFilter.FarmGroupIds != null && lookupSupplyKindFilter.FarmGroupIds.Count > 0)
                    {
                        query += " OR PV.Fertilizer.FarmGroupId in (SELECT id FROM @FarmGroupIds)";
                    }

                    query += ")))";
                }
                // The phyto test has no farm group condition: any phyto supply of the kind in the
                // user's domain counts. When the fertilizer test came first, the test is prefixed
                // with OR and wrapped in its own parenthesis, closed just after it.
                if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInPhyto)
                {
                    if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInFertilizer)
                    {
                        query += @" OR ( EXISTS (";
                    }
                    else
                    {
                        query += @" EXISTS (";
                    }
                    query += @"  SELECT 1
                                                FROM PV.Supply INNER JOIN PV.Phyto ON PV.Phyto.PhytoId = PV.Supply.Id
                                                                WHERE PV.Supply.SupplyKindId = PV_System.SupplyKind.Id AND
                                                                      PV.Supply.DomainId = @DomainId 
                                                               )";
                    if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInFertilizer)
                    {
                        query += @")";
                    }
                }
                // The other-supply test follows the fertilizer pattern, including the farm group
                // restriction on PV.OtherSupply.FarmGroupId. It is prefixed with OR when a
                // fertilizer or phyto test was emitted before it, and the number of closing
                // parentheses follows the same choice.
                if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInOtherSupply)
                {
                    if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInFertilizer ||
                        lookupSupplyKindFilter.OnlyUsedSupplyKindsInPhyto)
                    {
                        query += @" OR ( EXISTS (";
                    }
                    else
                    {
                        query += @" EXISTS (";
                    }
                    query += @"                  SELECT 1
                                                                FROM PV.Supply INNER JOIN PV.OtherSupply ON PV.OtherSupply.SupplyId = PV.Supply.Id
                                                                WHERE PV.Supply.SupplyKindId = PV_System.SupplyKind.Id AND
                                                                      PV.Supply.DomainId = @DomainId ";

                    query += " AND (PV.OtherSupply.FarmGroupId IS NULL";

                    if (lookupSupplyKindFilter.FarmGroupIds != null && lookupSupplyKindFilter.FarmGroupIds.Count > 0)
                    {
                        query += " OR PV.OtherSupply.FarmGroupId in (SELECT id FROM @FarmGroupIds)";
                    }

                    if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInFertilizer ||
                        lookupSupplyKindFilter.OnlyUsedSupplyKindsInPhyto)
                    {
                        query += @")))";
                    }
                    else
                    {
                        query += @"))";
                    }
                }
                // The seed test is last. It is prefixed with OR when any of the three earlier
                // tests was emitted, and it restricts PV.Seed.FarmGroupId the same way as the
                // fertilizer test.
                if(lookupSupplyKindFilter.OnlyUsedSupplyKindsInSeed)
                {
                    if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInFertilizer ||
                        lookupSupplyKindFilter.OnlyUsedSupplyKindsInPhyto ||
                        lookupSupplyKindFilter.OnlyUsedSupplyKindsInOtherSupply)
                    {
                        query += @" OR ( EXISTS (";
                    }
                    else
                    {
                        query += @" EXISTS (";
                    }
                    query += @"                  SELECT 1
                                                                FROM PV.Supply INNER JOIN PV.Seed ON PV.Seed.SeedId = PV.Supply.Id
                                                                WHERE PV.Supply.SupplyKindId = PV_System.SupplyKind.Id AND
                                                                      PV.Supply.DomainId = @DomainId ";

                    query += " AND (PV.Seed.FarmGroupId IS NULL";

                    if (lookupSupplyKindFilter.FarmGroupIds != null && lookupSupplyKindFilter.FarmGroupIds.Count > 0)
                    {
                        query += " OR PV.Seed.FarmGroupId in (SELECT id FROM @FarmGroupIds)";
                    }

                    if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInFertilizer ||
                        lookupSupplyKindFilter.OnlyUsedSupplyKindsInPhyto ||
                        lookupSupplyKindFilter.OnlyUsedSupplyKindsInOtherSupply)
                    {
                        query += @")))";
                    }
                    else
                    {
                        query += @"))";
                    }
                }
                // The closing parenthesis matches the " AND (" opened when any "used" flag was
                // set. Without such a flag no group was opened, so only the ORDER BY is appended.
                if (lookupSupplyKindFilter.OnlyUsedSupplyKindsInFertilizer || lookupSupplyKindFilter.OnlyUsedSupplyKindsInPhyto ||
                    lookupSupplyKindFilter.OnlyUsedSupplyKindsInOtherSupply || lookupSupplyKindFilter.OnlyUsedSupplyKindsInSeed)
                {
                    query += " ) ORDER BY Name;";
                }
                else
                {
                    query += " ORDER BY Name;";
                }
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // Two domain ids are bound. @LanlavikDomainId restricts the kind rows to
                        // the referential domain, and @DomainId restricts the used-supply tests to
                        // the user's domain.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // Both domain parameters are bound even when no EXISTS test mentions
                        // @DomainId. SQL Server accepts parameters that the text does not use.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The farm group table is bound only when the list is non-empty. That is
                        // the same test that decides whether the "@FarmGroupIds" conditions were
                        // written into the query.
                        if (lookupSupplyKindFilter.FarmGroupIds != null && lookupSupplyKindFilter.FarmGroupIds.Any())
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupSupplyKindFilter.FarmGroupIds));
                        }

                        if (lookupSupplyKindFilter.LoadingLevel == LoadingLevel.IdList)
                        {
                            // The kind ids are sent as an int table parameter, which the "SELECT
                            // Id FROM @SupplyKindIds" subquery reads.
                            command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", lookupSupplyKindFilter.IdsToLoad));
                        }

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            // The collection is created when the reader opens. An empty result
                            // gives an empty collection, while a SqlException before this point
                            // leaves the method returning null.
                            lookupSupplyKinds = new LookupSupplyKindCollection();
                            while (dataReader.Read())
                            {
                                LookupSupplyKind lookupSupplyKind = new LookupSupplyKind();
                                lookupSupplyKind.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                lookupSupplyKind.SupplyCategoryId = SqlQueryService.GetIntFromDataReader(dataReader, "SupplyCategoryId");
                                lookupSupplyKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                // ImageId always comes from the image join, because that join is
                                // INNER. ComponentDataUnitId is read straight from the kind row.
                                lookupSupplyKind.ImageId = SqlQueryService.GetGuidFromDataReader(dataReader, "ImageId");
                                lookupSupplyKind.ComponentDataUnitId = SqlQueryService.GetGuidFromDataReader(dataReader, "ComponentDataUnitId");
                                lookupSupplyKind.DefaultUrl = SqlQueryService.GetStringFromDataReader(dataReader, "WebAddress");
                                lookupSupplyKinds.Add(lookupSupplyKind);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    // SQL errors become violations through the supply handler, and null tells the
                    // caller that no kind list is available.
                    new SqlDataExceptionHandlerSupply().Analyze(exception, businessResult);
                    return null;
                }
            }

            return lookupSupplyKinds;
        }
        #endregion LoadSupplyKinds

        #region GetUsedSupplyKindsInSeeds

        /// <summary>
        /// Récupère la liste des types d'appro associés aux semences, groupés par groupe d'exploitations
        /// </summary>
        /// <param name="farmGroupIds">Identifiants des groupes d'exploitations (optionel)</param>
        /// <returns>Résultat de l'opération</returns>
        public BusinessResult<Dictionary<Guid, List<int>>> GetUsedSupplyKindsInSeeds(IList<Guid> farmGroupIds)
        {
            // A DataAccessSession with a null connection wraps the DAL call and reports into br.
            // The session is completed only when br is still successful, so a failed read leaves
            // it uncompleted. The returned dictionary comes from the DAL as-is.
            BusinessResult<Dictionary<Guid, List<int>>> br = new BusinessResult<Dictionary<Guid, List<int>>>();
            using (DataAccessSession session = new DataAccessSession(null, br))
            {
                br.Value = SupplyDalService.GetUsedSupplyKindsInSeeds(farmGroupIds, session.Connection as Connect, br);
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        #endregion

        #region GetUsedSupplyKindsInFertilizer

        /// <summary>
        /// Récupère la liste des types d'appro associés aux engrais, groupés par groupe d'exploitations
        /// </summary>
        /// <param name="farmGroupIds">Identifiants des groupes d'exploitations (optionel)</param>
        /// <returns>Résultat de l'opération</returns>
        public BusinessResult<Dictionary<Guid, List<int>>> GetUsedSupplyKindsInFertilizer(IList<Guid> farmGroupIds)
        {
            // Same pattern as the seed version: the DAL query for fertilizers runs inside a
            // session created with a null connection, and the session is completed only on
            // success.
            BusinessResult<Dictionary<Guid, List<int>>> br = new BusinessResult<Dictionary<Guid, List<int>>>();
            using (DataAccessSession session = new DataAccessSession(null, br))
            {
                br.Value = SupplyDalService.GetUsedSupplyKindsInFertilizer(farmGroupIds, session.Connection as Connect, br);
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        #endregion

        #region GetUsedSupplyKindsInOtherSupply

        /// <summary>
        /// Récupère la liste des types d'appro associés à des appros agricoles de l'utilisateur, groupés par groupe d'exploitations
        /// </summary>
        /// <param name="farmGroupIds">Identifiants des groupes d'exploitations (optionel)</param>
        /// <returns>Résultat de l'opération</returns>
        public BusinessResult<Dictionary<Guid, List<int>>> GetUsedSupplyKindsInOtherSupply(IList<Guid> farmGroupIds)
        {
            // Same session pattern for other supplies. The optional farm group ids are passed
            // through to the DAL unchanged.
            BusinessResult<Dictionary<Guid, List<int>>> br = new BusinessResult<Dictionary<Guid, List<int>>>();
            using (DataAccessSession session = new DataAccessSession(null, br))
            {
                br.Value = SupplyDalService.GetUsedSupplyKindsInOtherSupply(farmGroupIds, session.Connection as Connect, br);
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        #endregion GetUsedSupplyKindsInOtherSupply

        #region GetUsedSupplyKindsInPhyto

        /// <summary>
        /// Récupère la liste des types d'appro associés aux phyto utilisés
        /// </summary>
        /// <returns>Résultat de l'opération</returns>
        public BusinessResult<List<int>> GetUsedSupplyKindsInPhyto()
        {
            // Unlike the other three "used kinds" methods, this one takes no farm group ids and
            // returns a flat list of kind ids rather than a dictionary.
            BusinessResult<List<int>> br = new BusinessResult<List<int>>();
            using (DataAccessSession session = new DataAccessSession(null, br))
            {
                br.Value = SupplyDalService.GetUsedSupplyKindsInPhyto(session.Connection as Connect, br);
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        #endregion

        #region LoadRiskPhrases

        /// <summary>
        /// Chargement des phrases R 
        /// </summary>
        /// <param name="lookupRiskPhraseFilter">Filtre permettant de spécifier le type de chargement</param>
        /// <param name="businessResult">Résultat de l'opération de chargement</param>
        /// <returns>Collection de LookupRiskPhrase</returns>
        public LookupRiskPhraseCollection LoadRiskPhrases(LookupRiskPhraseFilter lookupRiskPhraseFilter, out BusinessResult businessResult)
        {
            // The filter is required, because its LoadingLevel, FilterValue, Version and SupplyIds
            // choose both the query text and its parameters.
            ParameterHelper.CheckNullParameter(lookupRiskPhraseFilter, "lookupRiskPhraseFilter");

            businessResult = new BusinessResult();
            LookupRiskPhraseCollection riskphrases = null;

            using (Connect connect = new Connect())
            {
                connect.Open();

                bool hasResourceString;
                // The same resource-join pattern gives the translated phrase text under the
                // RiskPhraseRS alias, with a _fr fallback when hasResourceString is true.
                string resourceStringJoin = SqlQueryService.GetResourceStringJoin("PV_System.RiskPhrase", "RiskPhraseRS", out hasResourceString);
                string query = @"SELECT
                                         Id,
                                         Code,
                                         Version,";
                if (hasResourceString)
                {
                    query += "ISNULL(RiskPhraseRS.Text,RiskPhraseRS_fr.Text) ";
                }
                else
                {
                    query += "RiskPhraseRS.Text ";
                }

                query += @" as Phrase 
                                         FROM PV_System.RiskPhrase " + resourceStringJoin;

                // FilterValue mode matches either a code starting with the value or a translated
                // name containing it. The name is translated in SQL through IW.GetResourceString
                // with the caller's language and country.
                if (lookupRiskPhraseFilter.LoadingLevel == LoadingLevel.FilterValue)
                {
                    query += @" WHERE PV_System.RiskPhrase.Code LIKE @FilterValueStartWith OR IW.GetResourceString(NameResourceId,@Language,@Country) LIKE @FilterValue ";
                    if (lookupRiskPhraseFilter.Version != null)
                    {
                        query += " AND PV_System.RiskPhrase.Version = @Version ";
                    }
                }
                else if (lookupRiskPhraseFilter.SupplyIds != null)
                {
                    // When supply ids are given instead, only phrases linked to those supplies
                    // through PV.Supply_RiskPhrase are read. When neither FilterValue nor
                    // SupplyIds applies, the query has no WHERE and returns every risk phrase.
                    query += @"      INNER JOIN PV.Supply_RiskPhrase
                                                            ON PV_System.RiskPhrase.Id = PV.Supply_RiskPhrase.RiskPhraseId
                                                        WHERE PV.Supply_RiskPhrase.SupplyId IN (SELECT Id FROM @SupplyIds) ";
                }

                // Newest phrase versions come first, and within a version the phrases are ordered
                // by code.
                query += " ORDER BY Version DESC, Code;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        if (lookupRiskPhraseFilter.LoadingLevel == LoadingLevel.FilterValue)
                        {
                            // Two patterns are bound from the same text: "%value%" for the name
                            // test and "value%" for the code prefix test. For example, a
                            // FilterValue of R1 becomes %R1% and R1%.
                            command.Parameters.AddWithValue("@FilterValue", "%" + lookupRiskPhraseFilter.FilterValue + "%");
                            command.Parameters.AddWithValue("@FilterValueStartWith", lookupRiskPhraseFilter.FilterValue + "%");
                            // Language and country come from ServiceContext.Current, so the name
                            // search follows the caller's context rather than a value in the
                            // filter.
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Language", ServiceContext.Current.Language.TwoLetterISOLanguageName));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Country", ServiceContext.Current.Country));
                            if (lookupRiskPhraseFilter.Version != null)
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@Version", (int)lookupRiskPhraseFilter.Version));
                        }
                        else if (lookupRiskPhraseFilter.SupplyIds != null)
                        {
                            // The supply ids travel as a Guid table parameter, which the "SELECT
                            // Id FROM @SupplyIds" subquery reads.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", lookupRiskPhraseFilter.SupplyIds));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        }
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            // The collection is created once the reader opens, so an empty result
                            // gives an empty collection and a SQL error leaves null.
                            riskphrases = new LookupRiskPhraseCollection();

                            while (dataReader.Read())
                            {
                                LookupRiskPhrase riskphrase = new LookupRiskPhrase();
                                riskphrase.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                riskphrase.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                                riskphrase.Phrase = SqlQueryService.GetStringFromDataReader(dataReader, "Phrase");
                                // Version is read as a nullable RiskAndSecurityPhraseVersions, so
                                // a phrase without a version keeps null.
                                riskphrase.Version = dataReader.GetNullableValue<RiskAndSecurityPhraseVersions>("Version");
                                riskphrases.Add(riskphrase);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    new SqlDataExceptionHandlerSupply().Analyze(exception, businessResult);
                    return null;
                }
            }

            return riskphrases;
        }

        #endregion LoadRiskPhrases

        #region LoadSafetyPhrases

        /// <summary>
        /// Chargement des phrases S pour la sécurité
        /// </summary>
        /// <param name="lookupSafetyPhraseFilter">Filtre permettant de spécifier le type de chargement</param>
        /// <param name="businessResult">Résultat de l'opération de chargement</param>
        /// <returns>Collection de LookupSafetyPhrase</returns>
        public LookupSafetyPhraseCollection LoadSafetyPhrases(LookupSafetyPhraseFilter lookupSafetyPhraseFilter, out BusinessResult businessResult)
        {
            // Validated first, because LoadingLevel, SupplyIds and Version below decide both the
            // query text and the parameter set.
            ParameterHelper.CheckNullParameter(lookupSafetyPhraseFilter, "lookupSafetyPhraseFilter");

            businessResult = new BusinessResult();
            LookupSafetyPhraseCollection safetyphrases = null;

            // This method does not open its own Connect in a using block. It takes one from
            // DalHelper.GetConnectLocal with no caller connection, and the finally block hands it
            // back with the matching DisposeConnectLocal call.
            Connect connect = DalHelper.GetConnectLocal(null);

            bool hasResourceString;
            // This is the same translated-text join as for risk phrases, here under the
            // SafetyPhraseRS alias.
            string resourceStringJoin = SqlQueryService.GetResourceStringJoin("PV_System.SafetyPhrase", "SafetyPhraseRS", out hasResourceString);
            string query = @"SELECT
                                            Id,
                                            Code,
                                            Version,";

            if (hasResourceString)
            {
                query += "ISNULL(SafetyPhraseRS.Text,SafetyPhraseRS_fr.Text) ";
            }
            else
            {
                query += "SafetyPhraseRS.Text ";
            }


            // The FROM clause comes right after the resource join, so the conditions appended next
            // attach to the joined rows.
            query += @" as Phrase  
                                         FROM PV_System.SafetyPhrase " + resourceStringJoin;

            if (lookupSafetyPhraseFilter.LoadingLevel == LoadingLevel.FilterValue)
            {
                // FilterValue mode matches a code prefix or a translated name that contains the
                // text. The filter text is resolved in SQL with the caller's language and country.
                query += @" WHERE PV_System.SafetyPhrase.Code LIKE @FilterValueStartWith OR IW.GetResourceString(NameResourceId,@Language,@Country) LIKE @FilterValue ";
            }
            else if (lookupSafetyPhraseFilter.SupplyIds != null)
            {
                // When supply ids are given, the link table PV.Supply_SafetyPhrase limits the
                // result to phrases attached to those supplies.
                query += @"    INNER JOIN PV.Supply_SafetyPhrase
                                                    ON PV_System.SafetyPhrase.Id = PV.Supply_SafetyPhrase.SafetyPhraseId
                                                WHERE PV.Supply_SafetyPhrase.SupplyId IN (SELECT Id FROM @SupplyIds) ";
            }

            // The version condition is appended after either branch. With neither branch there is
            // no WHERE before it, so it starts the WHERE clause itself.
            if (lookupSafetyPhraseFilter.Version != null)
            {
                // The version condition is joined with AND when one of the two branches above
                // already wrote a WHERE, and with WHERE otherwise. For example, a Version with no
                // FilterValue and no SupplyIds gives "WHERE PV_System.SafetyPhrase.Version =
                // @Version".
                query += (lookupSafetyPhraseFilter.LoadingLevel == LoadingLevel.FilterValue || lookupSafetyPhraseFilter.SupplyIds != null ? " AND" : " WHERE") + " PV_System.SafetyPhrase.Version = @Version ";
            }

            // Newest versions come first, then the phrases are ordered by code, as for risk
            // phrases.
            query += " ORDER BY Version DESC, Code;";

            try
            {
                using (SqlCommand command = connect.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    if (lookupSafetyPhraseFilter.LoadingLevel == LoadingLevel.FilterValue)
                    {
                        // The contains pattern "%value%" serves the name test and the prefix
                        // pattern "value%" serves the code test.
                        command.Parameters.AddWithValue("@FilterValue", "%" + lookupSafetyPhraseFilter.FilterValue + "%");
                        command.Parameters.AddWithValue("@FilterValueStartWith", lookupSafetyPhraseFilter.FilterValue + "%");
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Language", ServiceContext.Current.Language.TwoLetterISOLanguageName));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Country", ServiceContext.Current.Country));
                    }
                    else if (lookupSafetyPhraseFilter.SupplyIds != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", lookupSafetyPhraseFilter.SupplyIds));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }

                    // Version is bound independently of the two branches above, matching the
                    // condition that appended it to the query.
                    if (lookupSafetyPhraseFilter.Version != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@Version", (int)lookupSafetyPhraseFilter.Version));
                    }

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        // The collection exists only once the reader opened, so SQL errors lead to
                        // a null return after the violations are recorded.
                        safetyphrases = new LookupSafetyPhraseCollection();

                        while (dataReader.Read())
                        {
                            LookupSafetyPhrase safetyphrase = new LookupSafetyPhrase();
                            safetyphrase.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                            safetyphrase.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                            safetyphrase.Phrase = SqlQueryService.GetStringFromDataReader(dataReader, "Phrase");
                            // A null Version column stays null in the lookup object.
                            safetyphrase.Version = dataReader.GetNullableValue<RiskAndSecurityPhraseVersions>("Version");
                            safetyphrases.Add(safetyphrase);
                        }
                    }
                }
            }
            catch (SqlException exception)
            {
                new SqlDataExceptionHandlerSupply().Analyze(exception, businessResult);
                return null;
            }
            finally
            {
                // The finally block runs on the normal return and on the error return, so the
                // connection obtained at the top is released either way.
                DalHelper.DisposeConnectLocal(connect, null);
            }

            return safetyphrases;
        }

        #endregion LoadSafetyPhrases

        #region LoadSupplies

        /// <summary>
        /// Chargement des appros
        /// </summary>
        /// <param name="lookupSupplyFilter">Filtre permettant de spécifier le type de chargement</param>
        /// <param name="functionManager">Niveaux de droits</param>
        /// <param name="connect"> Connexion</param>
        /// <returns>Collection d'appros</returns>
        public BusinessResult<LookupSupplyCollection> LoadSupplies(LookupSupplyFilter lookupSupplyFilter, FunctionManagerBase functionManager, Connect connect = null)
        {
            // This method changes the caller's filter object in place, here and in the steps
            // below: RespectThreshold, SupplyCategories, SupplyKinds and the other kind flags can
            // all differ after the call.
            if (lookupSupplyFilter.IsUsedSorted && lookupSupplyFilter.FarmGroupId.IsEqual(Guid.Empty))
            {
                // Pas de groupe défini => on liste normalement (par ordre alpha)
                lookupSupplyFilter.IsUsedSorted = false;
            }

            // Value starts as null and is set to null again on SQL errors, so callers can tell "no
            // result" apart from an empty collection.
            BusinessResult<LookupSupplyCollection> businessResultLoadSupplies = new BusinessResult<LookupSupplyCollection>()
            {
                Value = null
            };
            BusinessResult businessResult;
            Connect connectLocal = null;

            if (lookupSupplyFilter.SupplyKinds != SupplyKinds.None)
            {
                // The SupplyKinds flags are read as one integer. kindNum & (kindNum - 1) clears
                // the lowest set bit, so the result is 0 exactly when one bit is set. For example,
                // 8 & 7 = 0 means a single kind, while 12 & 11 = 8 means two kinds.
                int kindNum = Convert.ToInt32(lookupSupplyFilter.SupplyKinds, CultureInfo.InvariantCulture);
                bool isMonoSupplyKind = (kindNum & (kindNum - 1)) == 0;   // On teste les puissances de 2 qui vaut 0
                // With a single kind requested, threshold paging is switched off, so all supplies
                // of that kind are loaded in one call.
                if (isMonoSupplyKind)
                {
                    lookupSupplyFilter.RespectThreshold = false;
                }
            }
            // A text search also disables paging, so every match is returned regardless of
            // LastLoadedId or the threshold.
            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.FilterValue)
            {
                lookupSupplyFilter.RespectThreshold = false;
            }

            // When no rights are supplied they are computed here, without a connection. Any
            // violation from that step is merged into the result and stops the loading at the
            // HasViolations test below.
            if (functionManager == null)
            {
                businessResult = new BusinessResult();
                // Rights are computed even when the initial stock date is not set.
                functionManager = ComputeRightDalService.GetFunctions(null, businessResult);
                businessResultLoadSupplies.Merge(businessResult);
            }

            // The scope option is derived from the caller's connection by DalHelper. The local
            // connection is obtained inside the scope, so the reads below take part in it.
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // connectLocal is either the caller's connection or one obtained for this
                    // call. The finally block passes both to DisposeConnectLocal, which decides
                    // what to release.
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // A rights failure skips the whole loading block. The method then returns the
                    // result with a null Value and the scope not completed.
                    if (!businessResultLoadSupplies.HasViolations())
                    {
                        bool hasSupplyUsedFirstInListRight = false;

                        if (!businessResultLoadSupplies.HasViolations())
                        {
                            // When the caller set neither categories nor kinds, the categories
                            // meant for display are used, so an unconstrained filter still loads a
                            // defined set.
                            if (lookupSupplyFilter.SupplyCategories == SupplyCategories.None && lookupSupplyFilter.SupplyKinds == SupplyKinds.None)
                            {
                                lookupSupplyFilter.SupplyCategories = lookupSupplyFilter.SupplyCategoriesToDisplay;
                            }
                            // The used-first ordering right is checked only when used sorting is
                            // still on. When that right is not None, supplies used in the farm
                            // group are flagged IsUsed and text searches switch to "contains".
                            if (lookupSupplyFilter.IsUsedSorted)
                            {
                                hasSupplyUsedFirstInListRight = !FunctionManagerServerHelper.IsRightTypeNone((FunctionManagerBase)(functionManager as FunctionManager), "217");
                            }

                            // SupplyFilterRight removes the categories and kinds the user has no
                            // right on. This must happen before computedCategories is derived, or
                            // forbidden categories would get a subquery.
                            lookupSupplyFilter = SupplyFilterRight(lookupSupplyFilter, functionManager);

                            // computedCategories combines the category flags with the categories
                            // owning the requested kinds and the seed-treatment kinds. For
                            // example, a filter with no category but one Phyto kind yields Phyto
                            // here, so the phyto subquery is built.
                            SupplyCategories computedCategories = lookupSupplyFilter.SupplyCategories;
                            foreach (var category in EnumHelperPV.MasterEnumValuesOf<SupplyCategories, SupplyKinds>(lookupSupplyFilter.SupplyKinds))
                            {
                                computedCategories |= category;
                            }
                            foreach (var category in EnumHelperPV.MasterEnumValuesOf<SupplyCategories, SupplyKinds>(lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment))
                            {
                                computedCategories |= category;
                            }

                            // When rights or flags leave no category at all, an empty collection
                            // is returned as a success without running any query.
                            if (computedCategories == SupplyCategories.None)
                            {
                                businessResultLoadSupplies.Value = new LookupSupplyCollection();
                                if (businessResultLoadSupplies.IsSuccess)
                                {
                                    transactionScope.Complete();
                                }
                                return businessResultLoadSupplies;
                            }

                            // ComputeQuery builds one UNION query with a part for each category
                            // present in computedCategories.
                            string query = ComputeQuery(computedCategories, lookupSupplyFilter, functionManager as FunctionManager);
                            // An empty query string leaves Value null. The method still returns
                            // success if nothing else failed.
                            if (!string.IsNullOrEmpty(query))
                            {
                                // The same BusinessResult collects violations from the query
                                // execution, the unit loading and the stock loading, so a single
                                // IsSuccess test covers them all.
                                businessResultLoadSupplies.Value = ExecuteQueryLoadSupplies(lookupSupplyFilter, functionManager, connectLocal, computedCategories, query, hasSupplyUsedFirstInListRight, businessResultLoadSupplies);
                            }
                        }
                    }

                    // The scope is completed only when no step recorded a violation. Otherwise
                    // disposing the scope lets the transaction roll back.
                    if (businessResultLoadSupplies.IsSuccess)
                    {
                        transactionScope.Complete();
                    }
                    return businessResultLoadSupplies;
                }
                catch (SqlException ex)
                {
                    // On a SQL error, the violations are recorded and the BusinessResult is returned
                    // without a value.
                    new SqlDataExceptionHandlerSupply().Analyze(ex, businessResultLoadSupplies);
                    // Value is cleared so that callers never receive a collection when the query
                    // failed.
                    businessResultLoadSupplies.Value = null;
                    return businessResultLoadSupplies;
                }
                finally
                {
                    // Runs on every exit path, including the early return for an empty category
                    // set and the SqlException return.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Runs the supply query and post-processes the rows in a fixed order. Referential rows
        /// shadowed by user copies are dropped first, then hidden rows, then threshold paging. Only
        /// then are used flags, units, phyto and fertilizer details and stock filled in. Paging
        /// comes after the two removals, so the page counts only rows that will actually be shown.
        /// </summary>
        private LookupSupplyCollection ExecuteQueryLoadSupplies(LookupSupplyFilter lookupSupplyFilter, FunctionManagerBase functionManager, Connect connectLocal, SupplyCategories computedCategories, string query, bool hasSupplyUsedFirstInListRight, BusinessResult businessResult)
        {
            var supplies = new LookupSupplyCollection();
            HashSet<Guid> usedInActionSupplyIds = null;
            // Supplies used in actions are read before the main command is created, because their
            // ids are bound as the @UsedInActionSupplyIds table parameter.
            if (lookupSupplyFilter.UsedActionOnly)
            {
                usedInActionSupplyIds = UsedInActionSupply(lookupSupplyFilter, connectLocal, businessResult);
            }
            try
            {
                // The session wraps the main read and the used-supply lookup on the same
                // connection, and it is completed only when businessResult is still successful.
                using (DataAccessSession session = new DataAccessSession(connectLocal, businessResult))
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        // Parameters are added after the query text is fixed. Each one is added
                        // only under the filter state that made the corresponding placeholder
                        // appear in the query.
                        SupplyAddCommandParameter(lookupSupplyFilter, functionManager, computedCategories, command, hasSupplyUsedFirstInListRight, usedInActionSupplyIds);

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // ReadSupply maps one row. It also derives the referential flag,
                                // the withdrawal state and the water suffix from the filter.
                                supplies.Add(ReadSupply(lookupSupplyFilter, dataReader));
                            }
                        }

                        // Must run before RemoveHiddens and paging, so that a referential row is
                        // removed whenever a matching user copy exists, even if that copy is then
                        // hidden.
                        RemoveReferentialSupplyWhenUserExists(supplies, lookupSupplyFilter);

                        RemoveHiddens(supplies, lookupSupplyFilter);

                        // Paging runs after the removals, so a page of threshold rows contains
                        // only supplies that will be returned.
                        RemoveRespectThreshold(supplies, lookupSupplyFilter, connectLocal, businessResult);

                        // The used-supply lookup is skipped when nothing is left to flag or
                        // filter.
                        if (supplies.Count > 0)
                        {
                            if (hasSupplyUsedFirstInListRight || lookupSupplyFilter.DisplayUsedSupplies)
                            {
                                // One query collects every supply id used in the filter's farm
                                // group, across actions, invoices, transfers, harvest deliveries,
                                // effluent stocks and delivery notes.
                                HashSet<Guid> usedSupplyIds = GetUsedSupplies(lookupSupplyFilter.FarmGroupId.Value, session.Connection, businessResult);
                                if (lookupSupplyFilter.DisplayUsedSupplies)
                                {
                                    // With DisplayUsedSupplies, supplies never used in the farm
                                    // group are dropped from the list.
                                    supplies.RemoveAll(item => !usedSupplyIds.Contains(item.Id));
                                }
                                if (hasSupplyUsedFirstInListRight)
                                {
                                    // Used supplies are marked with IsUsed = 1 so that later steps
                                    // can sort or filter on it. Unused ones keep their default
                                    // value.
                                    foreach (LookupSupply supply in supplies.Where(item => usedSupplyIds.Contains(item.Id)))
                                    {
                                        supply.IsUsed = 1;  // Marquer en Used = true
                                    }
                                }
                            }
                        }
                        if (businessResult.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }

                // Units are loaded after the session block, using the same connection, and any
                // unit error lands in the same businessResult.
                LoadUnits(connectLocal, businessResult, supplies);

                if (supplies != null)
                {
                    // Phyto, effluent stock and fertilizer details are added to the same supply
                    // objects. That method builds its own BusinessResult.
                    this.LoadOtherSupplyInfo(supplies, lookupSupplyFilter, computedCategories, connectLocal);
                }

                // Stock is loaded only when it is displayed, the action is not a prevention
                // action, and farms are given. Only user supplies qualify, and with
                // DisplayUsedSupplies only those whose IsUsed is 1.
                if (supplies != null && lookupSupplyFilter.IsStockDisplayed && lookupSupplyFilter.ActionStatus != ActionStatuses.PreventionAction && lookupSupplyFilter.FarmIds != null && lookupSupplyFilter.FarmIds.Any())
                {
                    LoadSupplyStock(lookupSupplyFilter.FarmIds, supplies.Where(item => item.IsReferential == 0 && (item.IsUsed == 1 || !lookupSupplyFilter.DisplayUsedSupplies)).ToList(), businessResult, connectLocal);
                }
            }
            catch (SqlException ex)
            {
                // A SQL error is recorded, but the supplies read so far are still returned.
                // LoadSupplies then sees the violation and replaces the value with null.
                new SqlDataExceptionHandlerSupply().Analyze(ex, businessResult);
            }

            return supplies;
        }

        /// <summary>
        /// Drops supplies whose IsVisible is 0, except when the caller asked for explicit ids,
        /// asked for non-visible rows, or asked only for supplies used in actions. In those cases
        /// hidden rows are kept.
        /// </summary>
        private static void RemoveHiddens(LookupSupplyCollection supplies, LookupSupplyFilter filter)
        {
            if (filter.LoadingLevel == LoadingLevel.IdList || filter.LoadingLevel == LoadingLevel.SelectedKeys)
            {
                return;
            }
            if (filter.LoadNoVisible)
            {
                return;
            }
            if (filter.UsedActionOnly)
            {
                return;
            }
            // IsVisible is a short, and only the value 0 counts as hidden.
            supplies.RemoveAll(item => item.IsVisible == 0);
        }
        /// <summary>
        /// Builds the set of referential ids that the user's own supplies point to, then removes
        /// those referential rows. Seeds use the variety ids, other supplies the national supply
        /// id. Only user supplies that are common or belong to the filter's farm group count. For
        /// example, with a farm group G, a user copy in group H does not hide its referential
        /// original.
        /// </summary>
        private static void RemoveReferentialSupplyWhenUserExists(LookupSupplyCollection supplies, LookupSupplyFilter filter)
        {
            HashSet<Guid> userNationalSupplyIds = new HashSet<Guid>(
                supplies.Where(
                    item => item.IsReferential == 0 &&
                        (filter.FarmGroupId.IsNullOrEmpty() || item.FarmGroupId.IsNullOrEmpty() || filter.FarmGroupId.IsEqual(item.FarmGroupId))
                ).Select(
                    item => item.SupplyCategory == SupplyCategories.Seed ? item.SeedNationalVarietyId : item.NationalSupplyId
                ).Where(item => item != null).Select(item => item.Value)
            );
            // A referential row is removed when its own id (for a seed, its SeedVarietyId) appears
            // in the set. For example, a user fertilizer whose NationalSupplyId equals referential
            // row R's Id removes R and keeps the user copy.
            supplies.RemoveAll(item => item.IsReferential == 1 && userNationalSupplyIds.Contains(item.SupplyCategory == SupplyCategories.Seed ? item.SeedVarietyId.Value : item.Id));
        }

        /// <summary>
        /// Pages through supplies by id. The list is sorted by Id, rows up to LastLoadedId are
        /// removed, and at most threshold rows are kept. For example, with sorted ids
        /// a&lt;b&lt;c&lt;d&lt;e, LastLoadedId b and threshold 2, the page holds c and d. The next
        /// call with LastLoadedId d returns e.
        /// </summary>
        private static void RemoveRespectThreshold(LookupSupplyCollection supplies, LookupSupplyFilter filter, ConnectBase connect, BusinessResult br)
        {
            if (!filter.RespectThreshold)
            {
                return;
            }

            // Sorting by Guid.CompareTo replaces the SQL order, so a paged list comes back in id
            // order, which the LastLoadedId comparison depends on.
            supplies.Sort((x, y) => x.Id.CompareTo(y.Id));
            // The page size is a configured threshold read through ThresholdService for the
            // SupplyQuantityLoaded concept.
            int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.SupplyQuantityLoaded, connect, br);
            supplies.RemoveAll(item => item.Id.CompareTo(filter.LastLoadedId) <= 0);
            if (supplies.Count > threshold)
            {
                // RemoveRange drops everything after the first threshold rows. A list no longer
                // than threshold is left as it is.
                supplies.RemoveRange(threshold, supplies.Count - threshold);
            }
        }

        /// <summary>
        /// Fills unit names and symbols in one batch. Both the stock unit and the optional purchase
        /// unit ids are collected, loaded once through UnitLoader, and then copied onto each
        /// supply.
        /// </summary>
        private static void LoadUnits(Connect connectLocal, BusinessResult businessResult, LookupSupplyCollection supplies)
        {
            // A null collection means nothing was loaded, so no unit query is issued.
            if (supplies == null)
            {
                return;
            }

            UnitLoader unitLoader = new UnitLoader(businessResult, connectLocal);

            // The HashSet keeps each unit id once, even when many supplies share the same unit.
            HashSet<Guid> unitIds = new HashSet<Guid>(supplies.Select(item => item.UnitId));
            unitIds.UnionWith(supplies.Where(item => item.PurchaseUnitId.HasValue).Select(item => item.PurchaseUnitId.Value));

            Units units = unitLoader.Load(unitIds);

            foreach (LookupSupply supply in supplies)
            {
                var unit = units.Get(supply.UnitId);
                supply.UnitSymbol = unit.Symbol;
                supply.UnitName = unit.Name;
                // Only supplies with a purchase unit get a purchase symbol. The others keep their
                // default value.
                if (supply.PurchaseUnitId.HasValue)
                {
                    var purchaseUnit = units.Get(supply.PurchaseUnitId.Value);
                    supply.PurchaseUnitSymbol = purchaseUnit.Symbol;
                }
            }
        }

        /// <summary>
        /// Wraps the lookup supplies in a SuppliesContainer and runs the phyto loader, the optional
        /// effluent stock step and the fertilizer loader over it. The collected BusinessResult is
        /// returned to the caller.
        /// </summary>
        private BusinessResult LoadOtherSupplyInfo(LookupSupplyCollection lookupSupplies, LookupSupplyFilter lookupSupplyFilter, SupplyCategories computedCategories, Connect connectLocal)
        {
            BusinessResult br = new BusinessResult();
            SuppliesContainer supplies = new SuppliesContainer();
            // The container receives the lookup supplies, and the loaders below work on the
            // container.
            supplies.AddRange(lookupSupplies);

            // Phyto
            new PhytoInfoLoader(connectLocal, br).Execute(supplies);

            // Stock
            if (lookupSupplyFilter.ActionStatus == ActionStatuses.PreventionAction && (computedCategories & SupplyCategories.Fertilizer) == SupplyCategories.Fertilizer &&
                !lookupSupplyFilter.CurrentHarvestYearId.IsNullOrEmpty() && lookupSupplyFilter.FarmIds != null && lookupSupplyFilter.FarmIds.Any())
            {
                // Effluent stock is computed only for prevention actions that include fertilizers,
                // with a current harvest year and at least one farm. The two effluent kinds' data
                // values are parsed into ints to pick out the matching supplies.
                List<int> supplyKindIds = new List<int>();
                supplyKindIds.Add(int.Parse(EnumHelper.GetDataValue(SupplyKinds.EffluentArgo), CultureInfo.CurrentCulture));
                supplyKindIds.Add(int.Parse(EnumHelper.GetDataValue(SupplyKinds.EffluentArgoNoPC), CultureInfo.CurrentCulture));

                BusinessResult subBr;
                // Only effluent supplies are passed, and only the first farm id is used for the
                // stock computation.
                Dictionary<Guid, decimal?> availableStocks = this.LoadAvailableEffluentStock(
                                    lookupSupplies.Where(item => supplyKindIds.Contains(item.SupplyKindId)).Select(item => item.Id).ToList(),
                                    lookupSupplyFilter.CurrentHarvestYearId,
                                    lookupSupplyFilter.FarmIds.FirstOrDefault(),
                                    connectLocal,
                                    out subBr);

                // Violations from the stock computation are merged before the stocks are applied,
                // so a failed computation leaves Stock untouched.
                br.Merge(subBr);
                // Only supplies returned by the stock query get a Stock value. Those with neither
                // an effluent stock nor a prevention action are not in the dictionary.
                if (availableStocks != null && br.IsSuccess)
                {
                    foreach (Guid supplyId in availableStocks.Keys)
                    {
                        // The value assigned can be negative, as worked out in
                        // LoadAvailableEffluentStock.
                        supplies.Get(supplyId).Stock = availableStocks[supplyId];
                    }
                }
            }

            // Fertilisant
            new FertiInfoLoader(connectLocal, br) { ConversionNeeded = lookupSupplyFilter.UnitConversionMode == UnitConversionMode.Standard }.Execute(supplies, lookupSupplyFilter.CurrentHarvestYearId);

            return br;

        }

        /// <summary>
        /// Maps one row of the union query to a LookupSupply, and derives three values from the
        /// filter and the row: the referential flag, the withdrawal state and the water-name
        /// suffix.
        /// </summary>
        private static LookupSupply ReadSupply(LookupSupplyFilter lookupSupplyFilter, SqlDataReader dataReader)
        {
            LookupSupply supply = new LookupSupply();
            supply.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
            supply.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
            supply.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
            supply.UnitId = SqlQueryService.GetGuidFromDataReader(dataReader, "UnitId");
            supply.SupplyKindId = SqlQueryService.GetIntFromDataReader(dataReader, "SupplyKindId");
            supply.ImageIconeId = SqlQueryService.GetGuidFromDataReader(dataReader, "ImageId");
            supply.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible");
            supply.PurchaseUnitConversion = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PurchaseUnitConversion");
            supply.PurchaseUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PurchaseUnitId");
            // The integer category id is turned into its invariant string so that EnumValueOf can
            // map it back to a SupplyCategories value.
            supply.SupplyCategory = EnumHelperPV.EnumValueOf<SupplyCategories>(SqlQueryService.GetIntFromDataReader(dataReader, "SupplyCategoryId").ToString(CultureInfo.InvariantCulture));
            supply.FarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "FarmGroupId");
            supply.DoseSeedNumber = SqlQueryService.GetIntFromDataReader(dataReader, "DoseSeedNumber");
            supply.PurchaseDoseSeedNumber = SqlQueryService.GetNullableIntFromDataReader(dataReader, "PurchaseDoseSeedNumber");
            // A row counts as referential (1) when its DomainId equals the Lanlavik domain id, and
            // as a user row (0) otherwise. Later steps such as shadow removal, stock loading and
            // the water suffix depend on this value.
            supply.IsReferential = (short)(SqlQueryService.GetIntFromDataReader(dataReader, "DomainId") == SqlQueryService.GetLanlavikDomainId() ? 1 : 0);
            supply.IsOpenFromAction = lookupSupplyFilter.IsOpenFromAction;
            supply.LastDateForUse = SqlQueryService.GetNullableDateFromDataReader(dataReader, "LastDateForUse");
            supply.SeedVarietyId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SeedVarietyId");
            supply.SeedNationalVarietyId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SeedNationalVarietyId");
            supply.FertiFertilizerId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "FertiFertilizerId");
            supply.NationalSupplyId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "NationalSupplyId");
            supply.NitrogenFertilizerKindId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "NitrogenFertilizerKindId");
            supply.CuadernoFertilizerMaterialId = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "CuadernoFertilizerMaterialId");
            supply.FertilizerMaterialSiexCode = SqlQueryService.GetStringFromDataReader(dataReader, "FertilizingMaterialDetailsCode");
            supply.DelayAfterApplication = SqlQueryService.GetNullableIntFromDataReader(dataReader, "DelayAfterApplication");

            // No last date for use means the withdrawal rule does not apply to the supply.
            if (supply.LastDateForUse == null)
            {
                supply.WithdrawalDateState = SupplyWithdrawalDateState.NotConcerned;
            }
            else if (lookupSupplyFilter.ActionDate.IsGreaterThan(supply.LastDateForUse))
            {
                supply.WithdrawalDateState = SupplyWithdrawalDateState.ForbiddenByDate;
            }
            else
            {
                supply.WithdrawalDateState = SupplyWithdrawalDateState.Usable;
            }

            // The ratio text is appended to the name of user water supplies only. Referential
            // water rows keep their plain name.
            if (lookupSupplyFilter.MustAddTextToWaterSupplies)
            {
                if (EnumHelperPV.EnumValueOf<SupplyKinds>(supply.SupplyKindId.ToString(CultureInfo.InvariantCulture)) == SupplyKinds.Water && supply.IsReferential == 0)
                {
                    supply.Name += ApplicationResources.Instance.GetStringByLanguage("Core.Supply.LookupSupplyModal.RatioInfo", ServiceContext.Current.Language);
                }
            }

            return supply;
        }

        /// <summary>
        /// Adds the parameters that depend on DataKinds, on the used-supply options and on seed
        /// rights. These must match the placeholders that the per-category services wrote into the
        /// query for the same filter state.
        /// </summary>
        private static void SupplyAddCommandParameterDataKind(LookupSupplyFilter lookupSupplyFilter,
            SqlCommand command, SupplyCategories computedCategories, FunctionManagerBase functionManager, bool hasSupplyUsedFirstInListRight)
        {
            #region DataKinds

            // Referential binds the referential domain under both @DomainId and @LanlavikDomainId,
            // so queries written for either name read only referential rows.
            if (lookupSupplyFilter.DataKinds == DataKinds.Referential)
            {
                // Both calls bind the referential domain. One uses the helper's default name and
                // the other uses @LanlavikDomainId.
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            }
            if (lookupSupplyFilter.DataKinds == DataKinds.User)
            {
                // User mode binds only the user's domain, so a query part naming @LanlavikDomainId
                // would have no parameter in this mode.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }
            if (lookupSupplyFilter.DataKinds == DataKinds.Both)
            {
                // Both mode binds the user's domain under @DomainId and the referential domain
                // under @LanlavikDomainId, so one query can read both kinds of rows.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            }

            #endregion

            #region OnlyUsedSupplyKind

            // @FarmGroupId is needed for mixed data and for the used-supply options. It is bound
            // only when one of the four supply categories is present, and it may be null when the
            // filter has no farm group.
            if (lookupSupplyFilter.DataKinds == DataKinds.Both || 
                    hasSupplyUsedFirstInListRight || 
                    lookupSupplyFilter.DisplayUsedSupplies)
            {
                if ((computedCategories & SupplyCategories.Fertilizer) == SupplyCategories.Fertilizer ||
                    (computedCategories & SupplyCategories.OtherSupply) == SupplyCategories.OtherSupply ||
                    (computedCategories & SupplyCategories.Phyto) == SupplyCategories.Phyto ||
                    (computedCategories & SupplyCategories.Seed) == SupplyCategories.Seed)
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", lookupSupplyFilter.FarmGroupId));
                }
            }

            #endregion

            #region Varieties

            // Botanical species ids are bound only for text searches over referential seeds. The
            // user must have an add-from-referential or creation right on one of the two seed
            // functions, and the list must be non-empty.
            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.FilterValue && (lookupSupplyFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential &&
                (computedCategories & SupplyCategories.Seed) == SupplyCategories.Seed)
            {
                if (FunctionManagerServerHelper.IsRightTypeAddFromReferential((FunctionManagerBase)(functionManager as FunctionManager), "43") ||
                    FunctionManagerServerHelper.IsRightTypeAddFromReferential((FunctionManagerBase)(functionManager as FunctionManager), "45") ||
                    FunctionManagerServerHelper.IsRightTypeCreation((FunctionManagerBase)(functionManager as FunctionManager), "43") ||
                    FunctionManagerServerHelper.IsRightTypeCreation((FunctionManagerBase)(functionManager as FunctionManager), "45"))
                {
                    if (lookupSupplyFilter.BotanicalSpeciesIds != null && lookupSupplyFilter.BotanicalSpeciesIds.Count > 0)
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@BotanicalSpeciesIds", lookupSupplyFilter.BotanicalSpeciesIds));
                    }
                }
            }

            #endregion
        }
        /// <summary>
        /// Clears the command's parameters and then adds each one under the same filter conditions
        /// that put its placeholder in the query. The domain and kind parameters are delegated to
        /// the two helper methods.
        /// </summary>
        private static void SupplyAddCommandParameter(LookupSupplyFilter lookupSupplyFilter, FunctionManagerBase functionManager, SupplyCategories computedCategories,
            SqlCommand command, bool hasSupplyUsedFirstInListRight, HashSet<Guid> usedInActionSupplyIds)
        {
            // Clearing first guarantees that only the parameters chosen below are sent, so none is
            // added twice.
            command.Parameters.Clear();

            SupplyAddCommandParameterDataKind(lookupSupplyFilter, command, computedCategories, functionManager, hasSupplyUsedFirstInListRight);

            // The used-in-action ids are bound only in that mode. When the mode is off the set is
            // null and is never bound.
            if (lookupSupplyFilter.UsedActionOnly)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UsedInActionSupplyIds", usedInActionSupplyIds));
            }

            // With LoadingLevel.All, already selected supplies are passed as @SelectedIds so the
            // query can take them into account alongside the full list.
            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.All && lookupSupplyFilter.SelectedKeys.IsNotNullOrEmpty())
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedIds", lookupSupplyFilter.SelectedKeys));
            }

            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.IdList || lookupSupplyFilter.LoadingLevel == LoadingLevel.SelectedKeys)
            {
                // An empty id list adds no @Ids parameter. IdList and SelectedKeys therefore
                // require IdsToLoad to be non-null.
                if (lookupSupplyFilter.IdsToLoad.Count > 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupSupplyFilter.IdsToLoad));
                }
            }

            // The kind id tables are bound only when the loading level is not IdList or
            // SelectedKeys, mirroring the kind restriction in the query.
            SupplyAddCommandParameterSupplyKinds(lookupSupplyFilter, command);

            // Phyto approval parameters are skipped for id loads and when unapproved phytos are to
            // be shown. In every other case @ActionDate is bound.
            if (lookupSupplyFilter.LoadingLevel != LoadingLevel.IdList && !lookupSupplyFilter.DisplayUnapprovedPhytos)
            {
                if (!lookupSupplyFilter.CropHarvestIds.IsNullOrEmpty())
                {
                    // When crop harvests are given, the "non specified" use-support code and the
                    // crop harvest ids are bound together, because the approval test reads both.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@PhytoUseSupport", EnumHelperPV.StringValueOf(PhytoUseSupportKinds.NonSpecified)));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropHarvestIds", lookupSupplyFilter.CropHarvestIds));
                }

                //Pour déterminer les phyto approuvés
                if (lookupSupplyFilter.ActionDate != null)
                {
                    // Approval is judged at the action date when one is set, and at today's date
                    // otherwise.
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@ActionDate", lookupSupplyFilter.ActionDate.Value));
                }
                else
                {
                    //Date courante
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@ActionDate", DateTime.Today));
                }
            }

            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.FilterValue)
            {
                // With the used-first right or FilterContains, the text matches anywhere in the
                // name. Otherwise it must match the start of the name.
                if (hasSupplyUsedFirstInListRight || lookupSupplyFilter.FilterContains)
                {
                    command.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupSupplyFilter.FilterValue));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupSupplyFilter.FilterValue));
                }
            }

            // Farm group ids are bound only for All and FilterValue. Id loads ignore them.
            if (lookupSupplyFilter.FarmGroupIds.IsNotNullOrEmpty())
            {
                if (lookupSupplyFilter.LoadingLevel == LoadingLevel.All || lookupSupplyFilter.LoadingLevel == LoadingLevel.FilterValue)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupSupplyFilter.FarmGroupIds));
                }
            }
        }

        /// <summary>
        /// Binds the requested kind ids and the seed-treatment phyto kind ids as int tables,
        /// converting each flag's string value to an int. Nothing is bound for IdList or
        /// SelectedKeys.
        /// </summary>
        private static void SupplyAddCommandParameterSupplyKinds(LookupSupplyFilter lookupSupplyFilter, SqlCommand command)
        {
            if (lookupSupplyFilter.LoadingLevel != LoadingLevel.IdList && lookupSupplyFilter.LoadingLevel != LoadingLevel.SelectedKeys)
            {
                // Both a non-None flag set and a positive count of set values are required, so an
                // empty IN table is never sent.
                if (lookupSupplyFilter.SupplyKinds != SupplyKinds.None && EnumHelperPV.CountValuesOf(lookupSupplyFilter.SupplyKinds) > 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", EnumHelperPV.StringListValuesOf(lookupSupplyFilter.SupplyKinds, false).Select(item => Convert.ToInt32(item))));
                    // Seed-treatment kinds are bound as @SupplyKindPhytoIds whether or not
                    // ordinary kinds were requested, which is why the same call appears in both
                    // branches.
                    if (lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment != SupplyKinds.None && EnumHelperPV.CountValuesOf(lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment) > 0)
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindPhytoIds", EnumHelperPV.StringListValuesOf(lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment, false).Select(item => Convert.ToInt32(item))));
                    }
                }
                else if (lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment != SupplyKinds.None && EnumHelperPV.CountValuesOf(lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment) > 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindPhytoIds", EnumHelperPV.StringListValuesOf(lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment, false).Select(item => Convert.ToInt32(item))));
                }
            }
        }

        /// <summary>
        /// Builds the supply query from one subquery per category, in a fixed order: fertilizer,
        /// other supply, phyto, seed. Each category's InternalLoad returns an array whose element 0
        /// is its subquery. For phyto, element 1 is a prefix placed before the whole union.
        /// </summary>
        private static string ComputeQuery(SupplyCategories computedCategories, LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager)
        {
            string query = string.Empty;

            BusinessResult<string[]> fertilizerQuery;
            BusinessResult<string[]> otherSupplyQuery;
            BusinessResult<string[]> phytoQuery;
            BusinessResult<string[]> seedQuery;

            string rankProductQuery = string.Empty;

            List<string> queries = new List<string>();

            // A category is included only when its flag is fully set in computedCategories. For
            // example, Fertilizer | Phyto yields two subqueries.
            if ((computedCategories & SupplyCategories.Fertilizer) == SupplyCategories.Fertilizer)
            {
                LoadFertilizerService loadFertilizerService = new LoadFertilizerService();
                fertilizerQuery = loadFertilizerService.InternalLoad(lookupSupplyFilter, functionManager);
                queries.Add(fertilizerQuery.Value[0]);
            }

            if ((computedCategories & SupplyCategories.OtherSupply) == SupplyCategories.OtherSupply)
            {
                LoadOtherSupplyService loadOtherSupplyService = new LoadOtherSupplyService();
                otherSupplyQuery = loadOtherSupplyService.InternalLoad(lookupSupplyFilter, functionManager);
                queries.Add(otherSupplyQuery.Value[0]);
            }

            if ((computedCategories & SupplyCategories.Phyto) == SupplyCategories.Phyto)
            {
                LoadPhytoService loadPhytoService = new LoadPhytoService();
                phytoQuery = loadPhytoService.InternalLoad(lookupSupplyFilter, functionManager);
                queries.Add(phytoQuery.Value[0]);
                // Only phyto supplies a prefix. It is kept apart because it must come before the
                // UNION, not inside one of its branches.
                rankProductQuery = phytoQuery.Value[1];
            }

            if ((computedCategories & SupplyCategories.Seed) == SupplyCategories.Seed)
            {
                LoadSeedService loadSeedService = new LoadSeedService();
                seedQuery = loadSeedService.InternalLoad(lookupSupplyFilter, functionManager);
                queries.Add(seedQuery.Value[0]);
            }

            // Each subquery is wrapped in parentheses and the parts are joined by UNION, which
            // also removes duplicate rows. For example, fertilizer and phyto give "(F) UNION (P)".
            // A single category gives just "(F)".
            query = String.Join("\n\nUNION\n\n", queries.Select(item => String.Format(CultureInfo.InvariantCulture, "(\n{0}\n)", item)));

            if (!String.IsNullOrEmpty(rankProductQuery) && !String.IsNullOrEmpty(query))
            {
                // The phyto prefix is put first, separated by blank lines, only when both it and
                // the union are non-empty.
                query = rankProductQuery + "\n\n" + query;
            }

            return query;
        }


        /// <summary>
        /// Returns the ids of supplies used anywhere in a farm group of the user's domain: actions,
        /// purchase invoices, transfer invoices, harvest deliveries, effluent stocks and fertilizer
        /// delivery notes. UNION and DISTINCT make each id appear once.
        /// </summary>
        private static HashSet<Guid> GetUsedSupplies(Guid farmGroupId, ConnectBase connect, BusinessResult br)
        {
            string query = @"
SELECT DISTINCT(SupplyId) FROM (
    -- Est-ce que l'appro est utilisé dans une intervention ?
    SELECT ASS.SupplyId AS SupplyId
    FROM PV.ActionSupport_Supply ASS
        INNER JOIN PV.Action A ON A.Id = ASS.ActionId AND A.DomainId = ASS.DomainId AND A.FarmGroupId = @FarmGroupId AND A.DomainId = @DomainId 

    UNION

    -- Est-ce que l'appro est utilisé dans une facture ?
    SELECT ISE.SupplyId AS SupplyId
    FROM PV.ItemSupplyEntry ISE 
        INNER JOIN PV.SupplyEntry SE ON SE.Id = ISE.SupplyEntryId AND SE.DomainId = ISE.DomainId
            INNER JOIN PV.Farm F ON F.FarmId = SE.FarmId AND F.DomainId = SE.DomainId
    WHERE F.FarmGroupId = @FarmGroupId AND F.DomainId = @DomainId 

    UNION

    -- Est-ce que l'appro est utilisé dans une facture de cession
    -- NB : pour trouver les appros utilisés dans un groupe on n'a pas besoin de regarder aussi sur l'exploit destination car elles sont dans le même groupe
    SELECT TII.SupplyId AS SupplyId 
    FROM PV.TransferInvoiceItem TII
        INNER JOIN PV.TransferInvoice TI ON TII.TransferInvoiceId = TI.Id AND TII.DomainId = TI.DomainId
            INNER JOIN PV.Farm SF ON TI.SourceFarmId = SF.FarmId AND TI.DomainId = SF.DomainId
    WHERE SF.FarmGroupId = @FarmGroupId AND SF.DomainId = @DomainId 

    UNION

    -- Est-ce que l'appro est utilisé dans un prélèvement ?
    SELECT HILD.SupplyId
    FROM PV.HarvestInvoiceLineDestination HILD
        INNER JOIN PV.Farm F ON HILD.FarmId = F.FarmId AND HILD.DomainId = F.DomainId
    WHERE HILD.DomainId = @DomainId AND F.FarmGroupId = @FarmGroupId

    UNION
                                                                
    -- Est-ce que l'appro est utilisé dans un stock d'effluent ?
    SELECT ES.FertilizerId AS SupplyId 
    FROM PV.EffluentStock ES
        INNER JOIN PV.Farm F ON F.FarmId = ES.FarmId AND F.DomainId = ES.DomainId
    WHERE F.FarmGroupId = @FarmGroupId AND F.DomainId = @DomainId 

    UNION
                                                                
    -- Est-ce que l'appro est utilisé dans un bordereau de livraison ?
    SELECT FDN.FertilizerId AS SupplyId 
    FROM PV.FertilizerDeliveryNote FDN
    WHERE FDN.FarmGroupId = @FarmGroupId AND FDN.DomainId = @DomainId

) AS A";
            // The HashSet makes the later Contains tests constant time when the supply list is
            // filtered or flagged.
            HashSet<Guid> used = new HashSet<Guid>();
            // The session runs on the passed connection and reports into br. It is completed only
            // when br is still successful.
            using (DataAccessSession session = new DataAccessSession(connect, br))
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                // The Guid is passed through the nullable-parameter helper, so @FarmGroupId is
                // typed the same way as in the supply query.
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", farmGroupId));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                {
                    while (dataAccessReaderResult.Read())
                    {
                        used.Add(SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "SupplyId"));
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return used;
        }

        /// <summary>
        /// Returns the ids of supplies used in actions of the filter's current harvest year in the
        /// user's domain. The actions are restricted to the filter's farm groups, or to actions
        /// without a farm group when that list is empty.
        /// </summary>
        private static HashSet<Guid> UsedInActionSupply(LookupSupplyFilter filter, Connect connect, BusinessResult br)
        {
            HashSet<Guid> hResult = new HashSet<Guid>();
            string query = @" 
SELECT DISTINCT PV.ActionSupport_Supply.SupplyId
FROM PV.ActionSupport_Supply
JOIN PV.Action ON (Action.Id = PV.ActionSupport_Supply.ActionId AND PV.Action.DomainId = PV.ActionSupport_Supply.DomainId)
WHERE PV.ActionSupport_Supply.DomainId = @DomainId
AND PV.Action.HarvestYearId = @HarvestYearId";
            // An empty farm group list switches the test to "FarmGroupId IS NULL", so the result
            // then covers only actions outside any group.
            if (filter.FarmGroupIds.Any())
            {
                query += @"
AND PV.Action.FarmGroupId IN (SELECT id FROM @FarmGroupIds)";
            }else
            {
                query += @"
AND PV.Action.FarmGroupId IS NULL";
            }
            using (DataAccessSession session = new DataAccessSession(connect, br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    if (filter.FarmGroupIds.Any())
                    {
                        // The table parameter is bound under the same test that wrote
                        // "@FarmGroupIds" into the query.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.FarmGroupIds));
                    }
                    // The harvest year comes from CurrentHarvestYearId, so it has to be set
                    // whenever UsedActionOnly is.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.CurrentHarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            hResult.Add(SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "SupplyId"));
                        }
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return hResult;
        }

        #endregion LoadSupplies

        #region SupplyFilterRight

        /// <summary>
        /// Removes from the filter every supply category the user has no right on, together with
        /// that category's kinds. Other supply, fertilizer and seed each depend on two functions,
        /// and a category is removed only when both are missing or None. Phyto depends on a single
        /// function. Id-based loads are not filtered.
        /// </summary>
        private static LookupSupplyFilter SupplyFilterRight(LookupSupplyFilter lookupSupplyFilter, FunctionManagerBase functionManager)
        {
            FunctionPV otherSupplyFunctionManager = null;
            FunctionPV otherSupplyAlternateFunctionManager = null;
            FunctionPV ferFarmerFunctionManager = null;
            FunctionPV ferCompagnyFunctionManager = null;
            FunctionPV seedFarmerFunctionManager = null;
            FunctionPV seedBuyerFunctionManager = null;
            FunctionPV phytoFunctionManager = null;

            // Each function is looked up by its code, and a null result is treated the same as
            // RightType.None.
            otherSupplyFunctionManager = functionManager.GetFunction("112") as FunctionPV;
            otherSupplyAlternateFunctionManager = functionManager.GetFunction("111") as FunctionPV;
            ferFarmerFunctionManager = functionManager.GetFunction("42") as FunctionPV;
            ferCompagnyFunctionManager = functionManager.GetFunction("41") as FunctionPV;
            seedFarmerFunctionManager = functionManager.GetFunction("43") as FunctionPV;
            seedBuyerFunctionManager = functionManager.GetFunction("45") as FunctionPV;
            phytoFunctionManager = functionManager.GetFunction("44") as FunctionPV;

            // Rights are applied only to list and search loads. IdList and SelectedKeys keep their
            // flags, so explicitly requested supplies are loaded whatever the rights.
            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.All || lookupSupplyFilter.LoadingLevel == LoadingLevel.FilterValue)
            {
                if (otherSupplyFunctionManager == null || otherSupplyFunctionManager.RightType == RightType.None)
                {
                    if (otherSupplyAlternateFunctionManager == null || otherSupplyAlternateFunctionManager.RightType == RightType.None)
                    {
                        if (lookupSupplyFilter.SupplyCategories != SupplyCategories.None)
                        {
                            // Clearing the category flag and the kind flags together stops a
                            // forbidden category from coming back through the category computation
                            // in LoadSupplies. If the filter is left with no categories and no
                            // kinds, LoadSupplies returns an empty list.
                            lookupSupplyFilter.SupplyCategories &= ~SupplyCategories.OtherSupply;
                        }
                        lookupSupplyFilter.SupplyKinds &= ~EnumHelperPV.EnumValuesOfMaster<SupplyCategories, SupplyKinds>(SupplyCategories.OtherSupply);
                    }
                }
                if (ferCompagnyFunctionManager == null || ferCompagnyFunctionManager.RightType == RightType.None)
                {
                    if (ferFarmerFunctionManager == null || ferFarmerFunctionManager.RightType == RightType.None)
                    {
                        if (lookupSupplyFilter.SupplyCategories != SupplyCategories.None)
                        {
                            lookupSupplyFilter.SupplyCategories &= ~SupplyCategories.Fertilizer;
                        }
                        // The same rule as for other supply: with neither fertilizer function
                        // granted, the Fertilizer category and all its kinds are removed.
                        lookupSupplyFilter.SupplyKinds &= ~EnumHelperPV.EnumValuesOfMaster<SupplyCategories, SupplyKinds>(SupplyCategories.Fertilizer);
                    }
                }
                if (seedFarmerFunctionManager == null || seedFarmerFunctionManager.RightType == RightType.None)
                {
                    if (seedBuyerFunctionManager == null || seedBuyerFunctionManager.RightType == RightType.None)
                    {
                        if (lookupSupplyFilter.SupplyCategories != SupplyCategories.None)
                        {
                            lookupSupplyFilter.SupplyCategories &= ~SupplyCategories.Seed;
                        }
                        // With neither seed function granted, the Seed category and all its kinds
                        // are removed.
                        lookupSupplyFilter.SupplyKinds &= ~EnumHelperPV.EnumValuesOfMaster<SupplyCategories, SupplyKinds>(SupplyCategories.Seed);
                    }
                }
                if (phytoFunctionManager == null || phytoFunctionManager.RightType == RightType.None)
                {
                    if (lookupSupplyFilter.SupplyCategories != SupplyCategories.None)
                    {
                        lookupSupplyFilter.SupplyCategories &= ~SupplyCategories.Phyto;
                    }
                    // Phyto kinds are also removed from the seed-treatment kinds, since those
                    // kinds would otherwise add Phyto back through the category computation.
                    lookupSupplyFilter.SupplyKinds &= ~EnumHelperPV.EnumValuesOfMaster<SupplyCategories, SupplyKinds>(SupplyCategories.Phyto);
                    lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment &= ~EnumHelperPV.EnumValuesOfMaster<SupplyCategories, SupplyKinds>(SupplyCategories.Phyto);
                }
            }

            // The same filter instance that was passed in is returned, now modified.
            return lookupSupplyFilter;             
        }

        #endregion SupplyFilterRight

        #region LoadSupplyStock
        
        /// <summary>
        /// Computes the displayed stock of user supplies. The farms are mapped to their purchase
        /// farms, each purchase farm's harvest-year stock is refreshed, and then the ending stocks
        /// of the latest harvest year are summed per supply and divided by the unit conversion. For
        /// example, ending stocks of 100 and 50 on two purchase farms with a conversion of 1000
        /// give 0.15.
        /// </summary>
        private static void LoadSupplyStock(List<Guid> farmIds, List<LookupSupply> lookupSupplies, BusinessResult businessResult, Connect connectLocal)
        {
            // An empty list skips every query, including the stock refresh.
            if (lookupSupplies == null || !lookupSupplies.Any())
            {
                return;
            }

            List<Guid> supplyIds = lookupSupplies.Select(item => item.Id).ToList();
            // Stock is always read for the last harvest year, whatever year the filter refers to.
            Guid harvestYearId = HarvestYearDalService.GetLastHarvestYearId(connectLocal).Value;

            FarmLoader farmLoader = new FarmLoader(businessResult, connectLocal);
            var allFarms = farmLoader.GetFarms(farmIds);

            // Several farms can share a purchase farm. The HashSet makes each one refreshed and
            // queried once.
            HashSet<Guid> purchaseFarmIds = new HashSet<Guid>();
            foreach (Guid farmId in farmIds)
            {
                var farm = allFarms.Get(farmId);
                // Farm ids that FarmLoader cannot find are skipped, so they add nothing to the
                // stock.
                if (farm != null)
                {
                    purchaseFarmIds.Add(farm.PurchaseFarmId);
                }
            }

            foreach (Guid purchaseFarmId in purchaseFarmIds)
            {
                // The refresh runs before the stock query so that the EndingStock values read
                // below are current.
                StockEngine.UpdateHarvestYearStock(connectLocal, harvestYearId, purchaseFarmId, businessResult);
            }

            StockQueryBuilder stockQueryBuilder = new StockQueryBuilder();
            stockQueryBuilder.FarmIds = new List<Guid>(purchaseFarmIds);
            stockQueryBuilder.HarvestYearIds = new List<Guid>() { harvestYearId };
            stockQueryBuilder.SupplyIds = new List<Guid>(supplyIds);
            // Only the ending stock and the supply id are selected. The query builder adds its own
            // conditions for farms, year and supplies.
            stockQueryBuilder.Fields.Add(new[] { "PV.StockSupply.EndingStock", "PV.StockSupply.SupplyId" });
            stockQueryBuilder.Build();

            Dictionary<Guid, decimal> stockDico = new Dictionary<Guid, decimal>();
            using (DataAccessSession session = new DataAccessSession(connectLocal, businessResult))
            using (DataAccessCommand command = session.CreateSqlCommand(stockQueryBuilder.Query))
            {
                // CopyParams transfers the builder's parameters, so the command text and its
                // parameters come from the same Build call.
                stockQueryBuilder.CopyParams(command.Parameters);
                using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                {
                    while (dataAccessReaderResult.Read())
                    {
                        Guid supplyId = dataAccessReaderResult.GetValue<Guid>("SupplyId");
                        // A null EndingStock is read as 0, so it adds nothing to the sum.
                        decimal endingStock = dataAccessReaderResult.GetValue<decimal>("EndingStock", 0);

                        // A supply has one stock row per purchase farm, and the rows are summed
                        // into a single figure.
                        if (stockDico.ContainsKey(supplyId))
                        {
                            stockDico[supplyId] += endingStock;
                        }
                        else
                        {
                            stockDico[supplyId] = endingStock;
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Conversions map each unit id to a factor, and the summed stock is divided by the
            // factor of the supply's own unit.
            Dictionary<Guid, decimal> units = CommonUnitRuleDalService.GetUnitConversions(Lanlavik.PV.Common.List.Unit.UnitUsageKinds.All, connectLocal, businessResult);
            foreach (LookupSupply lookupSupply in lookupSupplies)
            {
                decimal conversion;
                units.TryGetValue(lookupSupply.UnitId, out conversion);
                // A missing unit (TryGetValue leaves conversion at 0), a zero factor or no stock
                // row all give a stock of 0, which also prevents a division by zero.
                if (conversion != 0 && stockDico.ContainsKey(lookupSupply.Id))
                {
                    lookupSupply.Stock = stockDico[lookupSupply.Id] / conversion;
                }
                else
                {
                    lookupSupply.Stock = 0;
                }
            }
        }
        /// <summary>
        /// Returns the available effluent stock per supply for one farm and harvest year. This is
        /// estimated production + previous year's stock + imported − exported, minus the quantities
        /// used in prevention actions on the farm's plots, both divided by the unit conversion. For
        /// example, 100 + 20 + 10 − 30 = 100, and with 40 used in actions the result is 60.
        /// </summary>
        private Dictionary<Guid, decimal?> LoadAvailableEffluentStock(List<Guid> supplyIds, Guid harvestYearId, Guid farmId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            Connect connectLocal = null;

            string query = string.Empty;
            string queryUsed = string.Empty;

            Dictionary<Guid, decimal?> stockByEffluentId = new Dictionary<Guid, decimal?>();

            Guid effluentId;
            decimal? productionStock = null;
            decimal? informedStock = null;
            decimal? stock = null;

            // With no supply ids, neither query runs and an empty dictionary is returned.
            if (supplyIds.Any())
            {
                // A null term in the sum makes the whole SQL expression null, and such rows are
                // skipped below.
                query = @"SELECT PV.Supply.Id AS SupplyId
                    , (PV.EffluentStock.EstimatedProduction + PV.EffluentStock.PreviousHarvestYearStock + PV.EffluentStock.ImportedQuantity - PV.EffluentStock.ExportedQuantity) / PV.Unit.Conversion AS EffluentStock
                    FROM PV.Supply
                    INNER JOIN PV.EffluentStock ON (PV.EffluentStock.FertilizerId = PV.Supply.Id AND PV.EffluentStock.FarmId = @FarmId AND PV.EffluentStock.HarvestYearId = @HarvestYearId AND PV.EffluentStock.DomainId = PV.Supply.DomainId)
                    INNER JOIN PV.Unit ON (PV.Unit.Id = PV.Supply.UnitId)
                    WHERE PV.Supply.DomainId = @DomainId
                    AND PV.Supply.Id IN (SELECT Id FROM @SupplyIds)
                    GROUP BY PV.Supply.Id, PV.EffluentStock.EstimatedProduction, PV.EffluentStock.PreviousHarvestYearStock, PV.EffluentStock.ImportedQuantity, PV.EffluentStock.ExportedQuantity, PV.Unit.Conversion;";

                // Only actions with the prevention status are counted. Their quantities are summed
                // per supply over plots of the given farm.
                queryUsed = @"SELECT PV.Supply.Id AS SupplyId
                    , SUM(PV.ActionSupport_Supply.Quantity) / PV.Unit.Conversion AS ActionStock 
                    FROM PV.Supply
                    INNER JOIN PV.ActionSupport_Supply ON (PV.ActionSupport_Supply.SupplyId = PV.Supply.Id
                                                            AND PV.ActionSupport_Supply.DomainId = PV.Supply.DomainId)
                    INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport_Supply.ActionId
                                                    AND PV.Action.HarvestYearId = @HarvestYearId
                                                    AND PV.Action.DomainId = PV.ActionSupport_Supply.DomainId
                                                    AND PV.Action.ActionStatusId = @ActionStatusId )
                    INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId
                                                    AND PV.Plot.FarmId = @FarmId
                                                    AND PV.Plot.DomainId = @DomainId)
                    INNER JOIN PV.Unit ON (PV.Unit.Id = PV.Supply.UnitId)
                    WHERE PV.Supply.DomainId = @DomainId
                    AND PV.Supply.Id IN (SELECT Id FROM @SupplyIds)
                    GROUP BY PV.Supply.Id, PV.Unit.Conversion;";

                // The scope option again follows the caller's connection, and both reads run
                // inside the same scope.
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    try
                    {
                        connectLocal = DalHelper.GetConnectLocal(connect);

                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    effluentId = SqlQueryService.GetGuidFromDataReader(dataReader, "SupplyId");
                                    productionStock = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "EffluentStock");
                                    // Production rows that give null are ignored, so a supply with
                                    // only incomplete stock data is absent from the dictionary
                                    // unless actions exist.
                                    if (productionStock != null)
                                    {
                                        stock = 0m;
                                        if (stockByEffluentId.ContainsKey(effluentId))
                                        {
                                            stockByEffluentId[effluentId] = stockByEffluentId[effluentId] + productionStock;
                                        }
                                        else
                                        {
                                            // stock is 0 here, so the first value stored is the
                                            // production stock itself.
                                            stockByEffluentId.Add(effluentId, stock + productionStock);
                                        }
                                    }
                                }
                            }
                        }

                        using (SqlCommand command = connectLocal.CreateSqlCommand(queryUsed))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                            // The status id is the data value of PreventionAction parsed as an
                            // invariant int, matching the @ActionStatusId filter in the query.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", int.Parse(EnumHelper.GetDataValue(Common.Action.ActionStatuses.PreventionAction), CultureInfo.InvariantCulture)));

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    effluentId = SqlQueryService.GetGuidFromDataReader(dataReader, "SupplyId");
                                    informedStock = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ActionStock");
                                    if (informedStock != null)
                                    {
                                        stock = 0m;
                                        if (stockByEffluentId.ContainsKey(effluentId))
                                        {
                                            // Action usage is subtracted from the production stock
                                            // already stored.
                                            stockByEffluentId[effluentId] = stockByEffluentId[effluentId] - informedStock;
                                        }
                                        else
                                        {
                                            // A supply used in actions but with no production row
                                            // starts from 0, so its value becomes negative. For
                                            // example, 40 used gives −40.
                                            stockByEffluentId.Add(effluentId, stock - informedStock);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException)
                    {
                        // The SqlException is passed on to the caller after the finally block
                        // releases the connection. In LoadSupplies it ends in the catch of
                        // ExecuteQueryLoadSupplies.
                        throw;
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }

                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
            return stockByEffluentId;
        }
        #endregion LoadSupplyStock           

        #region LoadTreatmentKinds

        /// <summary>
        /// Chargement des TreatmentKinds
        /// </summary>
        /// <param name="lookupTreatmentKindFilter">Filtre permettant de spécifier le type de chargement</param>
        /// <param name="businessResult">Résultat de l'opération de chargement</param>
        /// <returns>Collection d'TreatmentKind</returns>
        public LookupTreatmentKindCollection LoadTreatmentKinds(LookupTreatmentKindFilter lookupTreatmentKindFilter, out BusinessResult businessResult)
        {
            // The out result is assigned before the check, so it exists even if validation stops
            // the method. The filter is checked for null, but its contents are not read by the
            // query.
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(lookupTreatmentKindFilter, "lookupTreatmentKindFilter");

            LookupTreatmentKindCollection lookupTreatmentKinds = null;
            LookupTreatmentKind lookupTreatmentKind = null;
            using (Connect connect = new Connect())
            {
                connect.Open();
                // Every treatment kind of the user's domain is returned, ordered by name, with no
                // other filtering.
                string query = @"SELECT
                                                Id,
                                                Name,
                                                Code
                                         FROM PV.TreatmentKind WHERE DomainId = @DomainId ORDER BY Name";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            // The collection is created once the reader opens. A SQL error leaves
                            // it null and returns null.
                            lookupTreatmentKinds = new LookupTreatmentKindCollection();
                            while (dataReader.Read())
                            {
                                lookupTreatmentKind = new LookupTreatmentKind();
                                lookupTreatmentKind.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                lookupTreatmentKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                lookupTreatmentKind.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                                lookupTreatmentKinds.Add(lookupTreatmentKind);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    // Errors here are analysed with the phyto exception handler, not the supply
                    // one.
                    new SqlDataExceptionHandlerPhyto().Analyze(exception, businessResult);
                    return null;
                }
            }

            return lookupTreatmentKinds;
        }

        #endregion LoadTreatmentKinds

        #region LoadPhytoUseSupports

        /// <summary>
        /// Chargement des LookupPhytoUseSupports 
        /// </summary>
        /// <param name="lookupPhytoUseSupportFilter">Filtre permettant de spécifier le type de chargement</param>
        /// <param name="businessResult">Résultat de l'opération de chargement</param>
        /// <returns>Collection PhytoUseSupport</returns>
        public LookupPhytoUseSupportCollection LoadPhytoUseSupports(LookupPhytoUseSupportFilter lookupPhytoUseSupportFilter, out BusinessResult businessResult)
        {
            // indispensable pour recupérer les intituliséen ressources.
            List<Guid> cropIdFromPhytoList = new List<Guid>();

            // Returns crops and system use supports. When referential data is asked for, the
            // user's own crops are read first and their national crop ids noted. The second query
            // reads the crops of the bound domain plus the system supports. Rows whose id is among
            // the noted national ids are skipped, so a referential crop already copied by the user
            // appears once.
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(lookupPhytoUseSupportFilter, "lookupPhytoUseSupportFilter");

            LookupPhytoUseSupportCollection lookupPhytoUseSupports = null;
            LookupPhytoUseSupport usesupport;
            bool isKeyIdTarget = false;

            // IdList needs an id list, since it is bound as @Ids in both queries.
            if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.IdList)
            {
                ParameterHelper.CheckNullParameter(lookupPhytoUseSupportFilter.IdsToLoad, "Ids");
            }
            else if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.SelectedKeys)
            {
                // SelectedKeys requires at least one of the id list and the code. The id condition
                // is used only when exactly one id is given.
                ParameterHelper.CheckNullAllParameters(new Dictionary<string, object> { { "Ids", lookupPhytoUseSupportFilter.IdsToLoad }, { "Code", lookupPhytoUseSupportFilter.CodeToLoad} });
                isKeyIdTarget = lookupPhytoUseSupportFilter.IdsToLoad != null && lookupPhytoUseSupportFilter.IdsToLoad.Count == 1;
            }

            // RequiresNew starts a separate transaction from any ambient one. It is completed only
            // when no violation was recorded.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    // The rights are read once, on this connection, and used below to decide which
                    // rows are flagged as referential.
                    FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, businessResult);

                    string query;
                    // The first query runs only when DataKinds includes Referential. Without that
                    // flag only the second query runs, and nothing is skipped as a duplicate.
                    if ((lookupPhytoUseSupportFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
                    {
                        query = @"
                                SELECT  
                                    PV.Crop.CropId AS Id, 
                                    PV.Crop.IsVisible AS IsVisible,
                                    PV.Harvest.Name,
                                    PV.Crop.NationalCropId,
                                    PV.Crop.AspectId,
                                    'UNDEFINED' AS Code
                                FROM PV.Crop 
                                INNER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id)
                                WHERE PV.Crop.DomainId = @DomainId ";
                        // IdList restricts to the ids, All keeps visible crops, a single selected
                        // id restricts to that id, and FilterValue searches visible crops by name.
                        // Other cases add no condition.
                        if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.IdList)
                        {
                            query += " AND PV.Crop.CropId in (SELECT id FROM @Ids)";
                        }
                        else if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.All)
                        {
                            query += " AND PV.Crop.IsVisible = 1";
                        }
                        else if (isKeyIdTarget)
                        {
                            query += " AND PV.Crop.CropId IN (SELECT id FROM @Ids) ";
                        }
                        else if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.FilterValue)
                        {
                            query += " AND PV.Harvest.Name like @FilterValue AND PV.Crop.IsVisible = 1";
                        }

                        try
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(query))
                            {
                                if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.IdList)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupPhytoUseSupportFilter.IdsToLoad));
                                }
                                else if (isKeyIdTarget)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupPhytoUseSupportFilter.IdsToLoad));
                                }
                                else if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.FilterValue)
                                {
                                    command.Parameters.AddWithValue("@FilterValue", "%" + lookupPhytoUseSupportFilter.FilterValue + "%");
                                }
                                // The first query binds the user's domain, so it reads the user's
                                // crops and their national crop ids.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                using (SqlDataReader dataReader = command.ExecuteReader())
                                {
                                    // Created here so the second query can add to the same
                                    // collection. It is created again there only if this query did
                                    // not run.
                                    lookupPhytoUseSupports = new LookupPhytoUseSupportCollection();
                                    while (dataReader.Read())
                                    {
                                        usesupport = new LookupPhytoUseSupport
                                        {
                                            Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id"),
                                            Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name"),
                                            IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible"),
                                            PhytoUseSupportKind = EnumHelperPV.EnumValueOf<PhytoUseSupportKinds>(SqlQueryService.GetStringFromDataReader(dataReader, "Code")),
                                            IsReferential = 0,
                                            AspectId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "AspectId")
                                        };

                                        lookupPhytoUseSupports.Add(usesupport);

                                        // indispensable pour recupérer les intituliséen ressources.
                                        cropIdFromPhytoList.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "NationalCropId"));
                                    }
                                }
                            }
                        }
                        catch (SqlException exception)
                        {
                            new SqlDataExceptionHandlerPhyto().Analyze(exception, businessResult);
                            return null;
                        }
                    }

                    // The second query is built in every case. Its crop part uses the same
                    // loading-level conditions as the first one.
                    query = @"
                                SELECT  
                                    PV.Crop.CropId AS Id, 
                                    PV.Crop.IsVisible AS IsVisible,
                                    PV.Harvest.Name,
                                    'UNDEFINED' AS Code,
                                    PV.Crop.AspectId
                                FROM PV.Crop 
                                INNER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id)
                                WHERE PV.Crop.DomainId = @DomainId";
                    if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.IdList)
                    {
                        query += " AND PV.Crop.CropId in (SELECT id FROM @Ids)";
                    }
                    else if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.All)
                    {
                        query += " AND PV.Crop.IsVisible = 1";
                    }
                    else if (isKeyIdTarget)
                    {
                        query += " AND PV.Crop.CropId IN (SELECT id FROM @Ids) ";
                    }
                    else if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.FilterValue)
                    {
                        query += " AND PV.Harvest.Name like @FilterValue AND PV.Crop.IsVisible = 1";
                    }

                    // The system use supports are appended with UNION ALL. Their Code column feeds
                    // PhytoUseSupportKind, while every crop row carries the literal 'UNDEFINED'.
                    string resourceFromJoin = SqlQueryService.GetResourceStringJoin("PV_System.PhytoUseSupport", "PhytoUseSupportRS", out bool hasResourceCategoryCrop);
                    query += @" UNION ALL
                                    SELECT  
                                        PV_System.PhytoUseSupport.Id, 1 AS IsVisible, ";
                    if (hasResourceCategoryCrop)
                    {
                        query += "ISNULL(PhytoUseSupportRS.Text,PhytoUseSupportRS_fr.Text) ";
                    }
                    else
                    {
                        query += "PhytoUseSupportRS.Text ";
                    }
                    query += @" as Name,  
                                        PV_System.PhytoUseSupport.Code, NULL AS AspectId
                                    FROM PV_System.PhytoUseSupport " + resourceFromJoin;

                    // With SelectedKeys, the system supports are limited by code or by the single
                    // id. Both can be set, in which case the id condition is ANDed to the code one.
                    if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.SelectedKeys)
                    {
                        if (lookupPhytoUseSupportFilter.CodeToLoad != null)
                        {
                            query += " WHERE PV_System.PhytoUseSupport.Code = @Code ";
                        }
                        if (isKeyIdTarget)
                        {
                            query += (lookupPhytoUseSupportFilter.CodeToLoad != null ? " AND" : " WHERE") + " PV_System.PhytoUseSupport.Id IN (SELECT id FROM @Ids) ";
                        }
                    }

                    // The ORDER BY applies to the whole UNION, so rows are ordered by code and
                    // then by name across crops and system supports.
                    query += " ORDER BY Code, Name;";

                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.IdList)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupPhytoUseSupportFilter.IdsToLoad));
                            }
                            else if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.SelectedKeys)
                            {
                                if (lookupPhytoUseSupportFilter.CodeToLoad != null)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", lookupPhytoUseSupportFilter.CodeToLoad));
                                }
                                if (isKeyIdTarget)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupPhytoUseSupportFilter.IdsToLoad));
                                }
                            }
                            else if (lookupPhytoUseSupportFilter.LoadingLevel == LoadingLevel.FilterValue)
                            {
                                command.Parameters.AddWithValue("@FilterValue", "%" + lookupPhytoUseSupportFilter.FilterValue + "%");
                            }

                            if ((lookupPhytoUseSupportFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
                            {
                                // With Referential, @DomainId is bound to the Lanlavik domain, so
                                // the crop part reads referential crops. Otherwise it reads the
                                // user's crops. The out parameter replaces businessResult at this
                                // point.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                            }
                            else
                            {
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            }

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // The collection is reused when the first query ran, so user
                                // crops, referential crops and system supports end up in one list.
                                if (lookupPhytoUseSupports == null)
                                {
                                    lookupPhytoUseSupports = new LookupPhytoUseSupportCollection();
                                }

                                while (dataReader.Read())
                                {
                                    usesupport = new LookupPhytoUseSupport
                                    {
                                        Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id"),
                                        IsVisible = (short)SqlQueryService.GetIntFromDataReader(dataReader, "IsVisible"),
                                        Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name"),
                                        PhytoUseSupportKind = EnumHelperPV.EnumValueOf<PhytoUseSupportKinds>(SqlQueryService.GetStringFromDataReader(dataReader, "Code")),
                                        IsReferential = 0,
                                        AspectId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "AspectId")
                                    };

                                    if (functionManager != null)
                                    {
                                        // When the right looked up by code 13 is not None, rows
                                        // whose kind is Undefined are flagged as referential in
                                        // Referential mode. Without that right, every row keeps
                                        // IsReferential 0.
                                        if (FunctionManagerServerHelper.GetReverseFunctionRightType(functionManager, "13") != RightType.None)
                                        {
                                            if (usesupport.PhytoUseSupportKind == PhytoUseSupportKinds.Undefined && (lookupPhytoUseSupportFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
                                            {
                                                // Cas 1 : Récupérer les cultures non spécifiées non visibles si l’utilisateur a le droit de gérer les paramètres catalogue
                                                usesupport.IsReferential = 1;
                                            }
                                        }
                                    }
                                    // Rows whose id matches a noted national crop id are not
                                    // added, which removes referential crops the user already has
                                    // a copy of.
                                    if (!cropIdFromPhytoList.Contains(usesupport.Id))
                                    {
                                        lookupPhytoUseSupports.Add(usesupport);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        new SqlDataExceptionHandlerPhyto().Analyze(exception, businessResult);
                        return null;
                    }
                }

                // The transaction is completed only without violations. Disposing the scope
                // otherwise ends it uncompleted.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            return lookupPhytoUseSupports;
        }

        #endregion LoadPhytoUseSupports

        #region LoadPhytoUseTargets

        /// <summary>
        /// Chargement des LookupPhytoUseTargets 
        /// </summary>
        /// <param name="lookupPhytoUseTargetFilter">Filtre permettant de spécifier le type de chargement</param>
        /// <param name="businessResult">Résultat de l'opération de chargement</param>
        /// <returns>Collection de LookupPhytoUseTarget</returns>
        public LookupPhytoUseTargetCollection LoadPhytoUseTargets(LookupPhytoUseTargetFilter lookupPhytoUseTargetFilter, out BusinessResult businessResult)
        {
            // indispensable pour recupérer les intituliséen ressources.
            List<Guid> targetIdFromPhytoList = new List<Guid>();

            // Mirrors LoadPhytoUseSupports for targets. In Referential mode the user's targets are
            // read first with their national ids. The second query unions the targets of the bound
            // domain with the system use targets, and skips referential targets the user already
            // copied.
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(lookupPhytoUseTargetFilter, "lookupPhytoUseTargettFilter");

            LookupPhytoUseTargetCollection lookupPhytoUseTargets = null;
            LookupPhytoUseTarget usetarget;
            bool isKeyIdTarget = false;

            if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.IdList)
            {
                ParameterHelper.CheckNullParameter(lookupPhytoUseTargetFilter.IdsToLoad, "Ids");
            }
            else if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.SelectedKeys)
            {
                ParameterHelper.CheckNullAllParameters(new Dictionary<string, object>() { { "Ids", lookupPhytoUseTargetFilter.IdsToLoad }, { "Code", lookupPhytoUseTargetFilter.CodeToLoad } });
                // As for use supports, a selected id is used only when exactly one id is given.
                isKeyIdTarget = lookupPhytoUseTargetFilter.IdsToLoad != null && lookupPhytoUseTargetFilter.IdsToLoad.Count == 1;
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    // The rights are read on this connection and later decide which rows are
                    // flagged as referential.
                    FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, businessResult);

                    string query;

                    if ((lookupPhytoUseTargetFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
                    {
                        // The user's targets are read with their kind label and national id, and
                        // the national ids go into targetIdFromPhytoList.
                        query = @"
                                SELECT  
                                    PV.Target.Id, 
                                    PV.Target.IsVisible,
                                    PV.Target.Name,
                                    PV.Target.NationalId,
                                    PV_System.TargetKind.Name AS TargetKindName,
                                    'UNDEFINED' AS Code
                                FROM PV.Target 
                                INNER JOIN PV_System.TargetKind ON (PV.Target.TargetKindId= PV_System.TargetKind.Id)
                                WHERE PV.Target.DomainId = @DomainId ";
                        // The branch order differs from use supports: the single selected id is
                        // tested before All. With one id only that id is loaded.
                        if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.IdList)
                        {
                            query += " AND PV.Target.Id in (SELECT id FROM @Ids)";
                        }
                        else if (isKeyIdTarget)
                        {
                            query += " AND PV.Target.Id IN (SELECT id FROM @Ids) ";
                        }
                        else if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.All)
                        {
                            query += " AND PV.Target.IsVisible = 1";
                        }
                        else if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.FilterValue)
                        {
                            query += " AND PV.Target.Name like @FilterValue AND PV.Target.IsVisible = 1";
                        }

                        try
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(query))
                            {
                                if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.IdList)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupPhytoUseTargetFilter.IdsToLoad));
                                }
                                else if (isKeyIdTarget)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupPhytoUseTargetFilter.IdsToLoad));
                                }
                                else if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.FilterValue)
                                {
                                    command.Parameters.AddWithValue("@FilterValue", "%" + lookupPhytoUseTargetFilter.FilterValue + "%");
                                }

                                // This first query is always bound to the user's domain, whatever
                                // DataKinds says.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                using (SqlDataReader dataReader = command.ExecuteReader())
                                {
                                    lookupPhytoUseTargets = new LookupPhytoUseTargetCollection();
                                    while (dataReader.Read())
                                    {
                                        usetarget = new LookupPhytoUseTarget
                                        {
                                            Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id"),
                                            Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name"),
                                            IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible"),
                                            PhytoUseTargetKind = EnumHelperPV.EnumValueOf<PhytoUseTargetKinds>(SqlQueryService.GetStringFromDataReader(dataReader, "Code")),
                                            IsReferential = 0,
                                            PhytoUseTargetKindLabel = SqlQueryService.GetStringFromDataReader(dataReader, "TargetKindName")
                                        };

                                        lookupPhytoUseTargets.Add(usetarget);

                                        // indispensable pour recupérer les intituliséen ressources.
                                        targetIdFromPhytoList.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "NationalId"));
                                    }
                                }
                            }
                        }
                        catch (SqlException exception)
                        {
                            new SqlDataExceptionHandlerPhyto().Analyze(exception, businessResult);
                            return null;
                        }
                    }

                    // The second query repeats the target conditions and is bound below to either
                    // the referential or the user domain.
                    query = @"
                                SELECT  
                                    PV.Target.Id, 
                                    PV.Target.IsVisible,
                                    PV.Target.Name,
                                    PV_System.TargetKind.Name AS TargetKindName,
                                    'UNDEFINED' AS Code
                                FROM PV.Target 
                                    INNER JOIN PV_System.TargetKind ON (PV.Target.TargetKindId= PV_System.TargetKind.Id)
                                WHERE PV.Target.DomainId = @DomainId";
                    if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.IdList)
                    {
                        query += " AND PV.Target.Id in (SELECT id FROM @Ids)";
                    }
                    else if (isKeyIdTarget)
                    {
                        query += " AND PV.Target.Id IN (SELECT id FROM @Ids) ";
                    }
                    else if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.All)
                    {
                        query += " AND PV.Target.IsVisible = 1";
                    }
                    else if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.FilterValue)
                    {
                        query += " AND PV.Target.Name like @FilterValue AND PV.Target.IsVisible = 1";
                    }

                    // System use targets are appended with UNION ALL and an empty kind label.
                    // Their codes give PhytoUseTargetKind, while the user and referential target
                    // rows carry 'UNDEFINED'.
                    string resourceFromJoin = SqlQueryService.GetResourceStringJoin("PV_System.PhytoUseTarget", "PhytoUseTargetRS", out bool hasResourcePlotKind);
                    query += @" UNION ALL
                                    SELECT  
                                        PV_System.PhytoUseTarget.Id, 1 AS IsVisible, ";
                    if (hasResourcePlotKind)
                    {
                        query += "ISNULL(PhytoUseTargetRS.Text,PhytoUseTargetRS_fr.Text) ";
                    }
                    else
                    {
                        query += "PhytoUseTargetRS.Text ";
                    }
                    query += @" as Name,     
                                        '' AS TargetKindName,
                                        PV_System.PhytoUseTarget.Code
                                    FROM PV_System.PhytoUseTarget " + resourceFromJoin;

                    // For SelectedKeys, the system targets are limited by code or by the single
                    // id (ANDed to the code one when both are set). For FilterValue, they are
                    // searched by translated name in the user's language.
                    if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.SelectedKeys)
                    {
                        if (lookupPhytoUseTargetFilter.CodeToLoad != null)
                        {
                            query += " WHERE PV_System.PhytoUseTarget.Code = @Code ";
                        }
                        if (isKeyIdTarget)
                        {
                            query += (lookupPhytoUseTargetFilter.CodeToLoad != null ? " AND" : " WHERE") + " PV_System.PhytoUseTarget.Id IN (SELECT id FROM @Ids) ";
                        }
                    }
                    else if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.FilterValue)
                    {
                        // Unlike use supports, a text search also filters the system targets, by
                        // their translated name in the caller's language and country.
                        query += " WHERE IW.GetResourceString(NameResourceId,@Language,@Country) LIKE @FilterValue ";
                    }

                    query += " ORDER BY Code, Name;";

                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.IdList)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupPhytoUseTargetFilter.IdsToLoad));
                            }
                            else if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.SelectedKeys)
                            {
                                if (lookupPhytoUseTargetFilter.CodeToLoad != null)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", lookupPhytoUseTargetFilter.CodeToLoad));
                                }
                                if (isKeyIdTarget)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupPhytoUseTargetFilter.IdsToLoad));
                                }
                            }
                            else if (lookupPhytoUseTargetFilter.LoadingLevel == LoadingLevel.FilterValue)
                            {
                                // The contains pattern "%value%" is used for both target names and
                                // translated system names. Language and country are added only in
                                // this mode.
                                command.Parameters.AddWithValue("@FilterValue", "%" + lookupPhytoUseTargetFilter.FilterValue + "%");
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Language", ServiceContext.Current.Language.TwoLetterISOLanguageName));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Country", ServiceContext.Current.Country));
                            }
                            if ((lookupPhytoUseTargetFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
                            {
                                // Referential mode binds the Lanlavik domain as @DomainId. The out
                                // result of GetLanlavikDomain replaces businessResult here.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                            }
                            else
                            {
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            }

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // The collection from the first query is reused, so user targets
                                // and referential rows end up in one list.
                                if (lookupPhytoUseTargets == null)
                                {
                                    lookupPhytoUseTargets = new LookupPhytoUseTargetCollection();
                                }
                                while (dataReader.Read())
                                {
                                    usetarget = new LookupPhytoUseTarget { 
                                        Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id"), 
                                        IsVisible = (short)SqlQueryService.GetIntFromDataReader(dataReader, "IsVisible"), 
                                        Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name"), 
                                        PhytoUseTargetKind = EnumHelperPV.EnumValueOf<PhytoUseTargetKinds>(SqlQueryService.GetStringFromDataReader(dataReader, "Code")), 
                                        PhytoUseTargetKindLabel = SqlQueryService.GetStringFromDataReader(dataReader, "TargetKindName"), 
                                        IsReferential = 0 
                                    };
                                    if (functionManager != null)
                                    {
                                        if (FunctionManagerServerHelper.GetReverseFunctionRightType(functionManager, "13") != RightType.None)
                                        {
                                            // With the right looked up by code 13, NonSpecified
                                            // targets are flagged as referential in Referential
                                            // mode.
                                            if (usetarget.PhytoUseTargetKind == PhytoUseTargetKinds.NonSpecified && (lookupPhytoUseTargetFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
                                            {
                                                usetarget.IsReferential = 1;
                                            }
                                        }
                                    }
                                    // Referential targets whose id was noted as a national id of a
                                    // user target are left out, so each target appears once.
                                    if (!targetIdFromPhytoList.Contains(usetarget.Id))
                                    {
                                        lookupPhytoUseTargets.Add(usetarget);
                                    }
                                }

                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        new SqlDataExceptionHandlerSupply().Analyze(exception, businessResult);
                        return null;
                    }
                }

                // The transaction is completed only when businessResult holds no violations.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            return lookupPhytoUseTargets;
        }

        #endregion LoadPhytoUseTargets

        #region LoadFertiFertilizers

        /// <summary>
        /// Chargement des types de produits de fertilisation
        /// </summary>
        /// <param name="lookupFertiFertilizerFilter">Filtre permettant de spécifier le type de chargement</param>
        /// <param name="businessResult">Résultat de l'opération de chargement</param>
        /// <returns>Collection de LookupFertilizer</returns>
        public LookupFertiFertilizerCollection LoadFertiFertilizers(LookupFertiFertilizerFilter lookupFertiFertilizerFilter, out BusinessResult businessResult)
        {
            // Returns fertilizer product types by id and name. LoadingLevel and DataKinds pick the
            // domains and the restriction. There is no ORDER BY, so rows come back in the order
            // SQL Server returns them.
            LookupFertiFertilizerCollection lookupFertiFertilizers = null;
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(lookupFertiFertilizerFilter, "lookupFertilizerFilter");
            ParameterHelper.CheckNullParameter(lookupFertiFertilizerFilter.LoadingLevel, "loadingLevel");
            ParameterHelper.CheckNullParameter(lookupFertiFertilizerFilter.DataKinds, "dataKinds");
            
            // IdList needs ids and FilterValue needs a value, since each is bound as a parameter
            // below.
            if (lookupFertiFertilizerFilter.LoadingLevel == LoadingLevel.IdList)
            {
                ParameterHelper.CheckNullParameter(lookupFertiFertilizerFilter.IdsToLoad, "IdsToLoad");
            }
            if (lookupFertiFertilizerFilter.LoadingLevel == LoadingLevel.FilterValue)
            {
                ParameterHelper.CheckNullParameter(lookupFertiFertilizerFilter.FilterValue, "FilterValue");
            }

            LookupFertiFertilizer lookupFertiFertilizer;
            using (Connect connect = new Connect())
            {
                connect.Open();
                string query;

                query = @" SELECT  Id,
                                                Name,
                                                Code
                                        FROM PV.FertiFertilizer";

                // With both Referential and User, both domains are read through an IN list.
                // Otherwise a single @DomainId is read, and the parameters below decide which
                // domain it holds.
                if ((lookupFertiFertilizerFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential &&
                (lookupFertiFertilizerFilter.DataKinds & DataKinds.User) == DataKinds.User)
                {
                    query += @" WHERE DomainId IN (@DomainId, @LanlavikDomainId) ";
                }
                else
                {
                    query += @" WHERE DomainId = @DomainId ";
                }
                if (lookupFertiFertilizerFilter.LoadingLevel == LoadingLevel.IdList)
                {
                    // The id restriction reads the Guid table bound as @IdsToLoad.
                    query += @" AND Id in (SELECT Id FROM @IdsToLoad)";
                }
                if (lookupFertiFertilizerFilter.LoadingLevel == LoadingLevel.FilterValue)
                {
                    // The name test uses LIKE, and the pattern bound below makes it a "contains"
                    // match.
                    query += @" AND Name LIKE @FilterValue";
                }

                query += " ;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        if ((lookupFertiFertilizerFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential &&
                            (lookupFertiFertilizerFilter.DataKinds & DataKinds.User) == DataKinds.User)
                        {
                            // The two named parameters match the IN (@DomainId, @LanlavikDomainId)
                            // clause.
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        }
                        else if ((lookupFertiFertilizerFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
                        {
                            // Referential alone binds the Lanlavik domain under the default
                            // @DomainId name, so the single-domain WHERE reads referential rows.
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        }
                        else if ((lookupFertiFertilizerFilter.DataKinds & DataKinds.User) == DataKinds.User)
                        {
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        }

                        if (lookupFertiFertilizerFilter.LoadingLevel == LoadingLevel.IdList)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupFertiFertilizerFilter.IdsToLoad));
                        }
                        if (lookupFertiFertilizerFilter.LoadingLevel == LoadingLevel.FilterValue)
                        {
                            // CreateContainsStringParameter builds the pattern, so the match can
                            // fall anywhere in the name.
                            command.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupFertiFertilizerFilter.FilterValue));
                        }

                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            lookupFertiFertilizers = new LookupFertiFertilizerCollection();
                            while (dataReader.Read())
                            {
                                lookupFertiFertilizer = new LookupFertiFertilizer();
                                lookupFertiFertilizer.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                lookupFertiFertilizer.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                lookupFertiFertilizer.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                                lookupFertiFertilizers.Add(lookupFertiFertilizer);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    // SQL errors are analysed with the generic handler typed on Fertilizer, then
                    // null is returned.
                    new SqlDataExceptionHandler<Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer>().Analyze(exception, businessResult);
                    return null;
                }
            }
            return lookupFertiFertilizers;
        }

        #endregion LoadFertiFertilizers

        #region GetSupply

        /// <summary>
        /// Méthode publique de récupération des informations d'un appro. Ces informations proviennent du cache de
        /// la dictionnaire passé en paramètre et s'il n'existe aucune information dans le cache pour l'appro demandé alors
        /// ce dernier sera chargé via le service de chargements des appros.
        /// </summary>
        /// <param name="supplyId">Identifiant de l'appro à récupérer</param>
        /// <param name="memorizedSupplies">Référence sur le dictionnaire qui sert de cache</param>
        /// <param name="connect">Connexion à la base</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>Une référence sur les informations de l'appro trouvé</returns>
        public LookupSupply GetSupply(Guid supplyId, Dictionary<Guid, LookupSupply> memorizedSupplies, Connect connect, BusinessResult businessResult)
        {
            // Looks the supply up in the caller's dictionary first. On a miss it loads the single
            // supply by id over both data kinds and all four categories, using rights computed on
            // the caller's connection, and caches the first row found. A supply that is not found
            // returns null and is not cached, so the next call queries again.
            ParameterHelper.CheckNullParameter(supplyId, "supplyId");
            ParameterHelper.CheckNullParameter(memorizedSupplies, "memorizedSupplies");

            memorizedSupplies.TryGetValue(supplyId, out LookupSupply supply);

            if (supply == null)
            {
                // IdList with a single id skips the rights filter on categories, so the supply is
                // loaded whatever category it belongs to.
                LookupSupplyFilter lookupSupplyFilter = new LookupSupplyFilter
                {
                    LoadingLevel = LoadingLevel.IdList,
                    IdsToLoad = new HashSet<Guid> { supplyId },
                    DataKinds = DataKinds.Both,
                    SupplyCategories = SupplyCategories.Fertilizer | SupplyCategories.OtherSupply | SupplyCategories.Phyto | SupplyCategories.Seed
                };
                // Rights are computed on the caller's connection and report into the caller's
                // businessResult, which the success test below reads.
                FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, businessResult);
                BusinessResult<LookupSupplyCollection> suppliesResult = this.LoadSupplies(lookupSupplyFilter, functionManager, connect);
                // Both the caller's result and a non-empty value from LoadSupplies are required
                // before anything is cached.
                if (businessResult.IsSuccess && suppliesResult.Value != null && suppliesResult.Value.Any())
                {
                    // Only the first row is kept. IdList loads keep hidden rows, so a hidden
                    // supply can still be returned here.
                    supply = suppliesResult.Value.First();
                    memorizedSupplies.Add(supplyId, supply);
                }
            }
            return supply;
        }

        #endregion

        #region GetTreatmentKind

        /// <summary>
        /// Méthode publique de récupération des informations d'un type de traitement. Ces informations proviennent du cache de
        /// la dictionnaire passé en paramètre et s'il n'existe aucune information dans le cache pour l'appro demandé alors
        /// ce dernier sera chargé via le service de chargements des types de traitements.
        /// </summary>
        /// <param name="treatmentKindId">Identifiant du type de traitement à récupérer</param>
        /// <param name="memorizedTreatmentKinds">Référence sur le dictionnaire qui sert de cache</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>Une référence sur les informations du type de traitement trouvé</returns>
        public LookupTreatmentKind GetTreatmentKind(Guid treatmentKindId, Dictionary<Guid, LookupTreatmentKind> memorizedTreatmentKinds, BusinessResult businessResult)
        {
            // Looks the kind up in the caller's dictionary and, on a miss, loads all treatment
            // kinds of the domain and picks the one with the requested id.
            ParameterHelper.CheckNullParameter(treatmentKindId, "treatmentKindId");
            ParameterHelper.CheckNullParameter(memorizedTreatmentKinds, "memorizedTreatmentKinds");

            memorizedTreatmentKinds.TryGetValue(treatmentKindId, out LookupTreatmentKind treatmentKind);

            if (treatmentKind == null)
            {
                // An empty filter is enough, because LoadTreatmentKinds checks only that its
                // filter is not null and reads the whole domain.
                LookupTreatmentKindFilter lookupTreatmentKindFilter = new LookupTreatmentKindFilter();
                LookupTreatmentKindCollection treatmentKindsResult = this.LoadTreatmentKinds(lookupTreatmentKindFilter, out businessResult);
                // Nothing is looked up or cached when the load failed or the domain has no
                // treatment kinds.
                if (businessResult.IsSuccess && treatmentKindsResult.Any())
                {
                    treatmentKind = treatmentKindsResult.Find(item => item.Id.IsEqual(treatmentKindId));
                    // Find can return null, and null is then cached for the id. Later calls see
                    // null and reload, because the check is on the value, and the reload
                    // overwrites the cached entry.
                    memorizedTreatmentKinds[treatmentKindId] = treatmentKind;
                }
            }

            return treatmentKind;
        }
        #endregion

        #region LoadNitrogenFertilizerKinds

        /// <summary>
        /// Chargement les id, nom des types d'azote.
        /// </summary>
        /// <param name="lookupNitrogenFertilizerKindFilter"> Filtre uniquement avec filtre par valeur</param>
        /// <returns>Collection Of Lookup Nitrogen Fertilizer Kind</returns>
        public BusinessResult<LookupNitrogenFertilizerKindCollection> LoadNitrogenFertilizerKinds(LookupNitrogenFertilizerKindFilter lookupNitrogenFertilizerKindFilter)
        {
            // Returns nitrogen fertilizer kinds from the referential domain with translated names.
            // The loading level adds an id or name restriction, and the rows are read through a
            // DataAccessSession that reports into the returned result.
            ParameterHelper.CheckNullParameter(lookupNitrogenFertilizerKindFilter, "LookupNitrogenFertilizerKindFilter");
            ParameterHelper.CheckNullParameter(lookupNitrogenFertilizerKindFilter.LoadingLevel, "LookupNitrogenFertilizerKindFilter.LoadingLevel");

            BusinessResult<LookupNitrogenFertilizerKindCollection> businessresult = new BusinessResult<LookupNitrogenFertilizerKindCollection>();
            LookupNitrogenFertilizerKindCollection lookupNitrogenFertilizerKindColletion;

            bool hasResourceString;
            // Same translated-name join, with the NitrogenFertilizerKindRS alias and its _fr
            // fallback.
            string resourceStringJoin = SqlQueryService.GetResourceStringJoin("PV_System.NitrogenFertilizerKind", "NitrogenFertilizerKindRS", out hasResourceString);
            string query = @"  SELECT PV_System.NitrogenFertilizerKind.Id AS Id,  ";
            if (hasResourceString)
            {
                query += "ISNULL(NitrogenFertilizerKindRS.Text,NitrogenFertilizerKindRS_fr.Text) ";
            }
            else
            {
                query += "NitrogenFertilizerKindRS.Text ";
            }

            query += @" as Name 
                        FROM PV_System.NitrogenFertilizerKind " + resourceStringJoin +
                        " WHERE PV_System.NitrogenFertilizerKind.DomainId = @LanlavikDomainId";
            // IdList reads the int table bound as @IdsToLoad.
            if (lookupNitrogenFertilizerKindFilter.LoadingLevel == LoadingLevel.IdList)
            {
                query += " AND Id in (SELECT Id FROM @IdsToLoad)";
            }

            if (lookupNitrogenFertilizerKindFilter.LoadingLevel == LoadingLevel.FilterValue)
            {
                // The search compares the translated name expression from GetResourceString, and
                // the pattern bound below makes it a "starts with" match.
                query += " AND " + SqlQueryService.GetResourceString("NameResourceId") + " LIKE @FilterValue";
            }
            query += ";";

            using (DataAccessSession session = new DataAccessSession(businessresult))
            {
                // Created before the command runs, so Value becomes an empty collection when no
                // row matches.
                lookupNitrogenFertilizerKindColletion = new LookupNitrogenFertilizerKindCollection();

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    // Only the referential domain is bound. This method never reads the user's
                    // nitrogen kinds.
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    if (lookupNitrogenFertilizerKindFilter.LoadingLevel == LoadingLevel.IdList)
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IdsToLoad", lookupNitrogenFertilizerKindFilter.IdsToLoad));
                    }

                    if (lookupNitrogenFertilizerKindFilter.LoadingLevel == LoadingLevel.FilterValue)
                    {
                        command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupNitrogenFertilizerKindFilter.FilterValue));
                    }

                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            LookupNitrogenFertilizerKind lookupNitrogenType = new LookupNitrogenFertilizerKind();
                            lookupNitrogenType.Id = dataAccessReaderResult.GetValue<int>("Id");
                            lookupNitrogenType.Name = dataAccessReaderResult.GetStringValue("Name");
                            lookupNitrogenFertilizerKindColletion.Add(lookupNitrogenType);
                        }
                    }
                }
                // The session is completed only on success. Value is still set afterwards, so a
                // failure can return a partly filled collection together with its violations.
                if (businessresult.IsSuccess)
                {
                    session.Complete();
                }
            }
            businessresult.Value = lookupNitrogenFertilizerKindColletion;
            return businessresult;
        }
        #endregion LoadNitrogenFertilizerKinds

        #region LoadActiveSubstances

        /// <summary>
        /// Charger les substances actives
        /// </summary>
        /// <param name="filter">Filtre de chargement</param>
        /// <returns>Résultat métier</returns>
        public BusinessResult<LookupActiveSubstanceCollection> LoadActiveSubstances(LookupActiveSubstanceFilter filter)
        {
            // Returns active substances with their maximum quantity converted to the plot surface
            // unit. Each row is tagged Referential or User by its domain. In Both mode,
            // referential substances already copied by the user are left out.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Id-based loads need a list. An empty list returns an empty collection at once,
            // without opening a session.
            if (filter.LoadingLevel == LoadingLevel.IdList || filter.LoadingLevel == LoadingLevel.SelectedKeys)
            {
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "filter.IdsToLoad");

                if (!filter.IdsToLoad.Any())
                {
                    return new BusinessResult<LookupActiveSubstanceCollection>()
                    {
                        Value = new LookupActiveSubstanceCollection()
                    };
                }
            }
            LookupActiveSubstanceCollection result = null;
            LookupActiveSubstance lookupActiveSubstance;
            string query;

            BusinessResult<LookupActiveSubstanceCollection> businessResult = new BusinessResult<LookupActiveSubstanceCollection>();
            BusinessResult<PlotKindSurfaceUnit> plotKindSurfaceUnitSettingsBusinessResult = null;
            Guid plotKindSurfaceUnitSettingsId;
            BusinessResult subBusinessResult = new BusinessResult();
            Dictionary<Guid, decimal> unitConversions = null;
            int currentDomain;

            // The session reports SQL errors through the active substance exception handler into
            // businessResult.
            using (DataAccessSession<SqlDataExceptionHandlerActiveSubstance> session = new DataAccessSession<SqlDataExceptionHandlerActiveSubstance>(businessResult))
            {
                query = @"SELECT PV.ActiveSubstance.Id,
                                                           PV.ActiveSubstance.Name,
                                                           PV.ActiveSubstance.Code,
                                                           PV.ActiveSubstance.MaxQuantity,
                                                           PV.ActiveSubstance.DomainId
                                                   FROM PV.ActiveSubstance ";
                // Both mode reads both domains, excluding referential substances whose id is the
                // NationalActiveSubstanceId of one of the user's substances. For example, if the
                // user copied substance R, only the copy is returned.
                if (filter.DataKinds == DataKinds.Both)
                {
                    query += @" WHERE ((( PV.ActiveSubstance.DomainId = @LanlavikDomainId) OR (PV.ActiveSubstance.DomainId = @DomainId))
                                                                    AND (PV.ActiveSubstance.Id NOT IN ( SELECT PV.ActiveSubstance.NationalActiveSubstanceId 
                                                                                                        FROM PV.ActiveSubstance 
                                                                                                        WHERE PV.ActiveSubstance.DomainId = @DomainId 
                                                                                                        AND PV.ActiveSubstance.NationalActiveSubstanceId IS NOT NULL)))";
                }
                else
                {
                    // For other modes the single @DomainId is bound below to the user's or the
                    // referential domain.
                    query += " WHERE PV.ActiveSubstance.DomainId = @DomainId";
                }

                if (filter.LoadingLevel == LoadingLevel.IdList || filter.LoadingLevel == LoadingLevel.SelectedKeys)
                {
                    query += " AND PV.ActiveSubstance.Id IN (SELECT Id FROM @Ids)";
                }
                query += ";";

                // Plot Kind Surface Unit
                plotKindSurfaceUnitSettingsBusinessResult = SettingsManager.GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType.Plot, session.Connection);
                businessResult.Merge(plotKindSurfaceUnitSettingsBusinessResult);
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }
                plotKindSurfaceUnitSettingsId = plotKindSurfaceUnitSettingsBusinessResult.Value.UnitId;

                // Unit conversions
                unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.All, session.Connection as Connect, subBusinessResult);
                businessResult.Merge(subBusinessResult);
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }

                // currentDomains
                currentDomain = PVContextService.GetLanlavikDomain(out subBusinessResult);
                businessResult.Merge(subBusinessResult);
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    switch (filter.DataKinds)
                    {
                        // Both mode needs both names bound. User and Referential each bind only
                        // @DomainId, to the user's domain or to the Lanlavik domain. Other
                        // DataKinds values bind nothing.
                        case DataKinds.Both:
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                            break;
                        case DataKinds.User:
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            break;
                        case DataKinds.Referential:
                            command.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                            break;
                    }
                    if (filter.LoadingLevel == LoadingLevel.IdList || filter.LoadingLevel == LoadingLevel.SelectedKeys)
                    {
                        // The ids are bound as a Guid table for the "SELECT Id FROM @Ids"
                        // subquery.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.IdsToLoad));
                    }

                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        // Rows are read only while the result is still successful. Otherwise
                        // result stays null and so does Value.
                        if (businessResult.IsSuccess)
                        {
                            result = new LookupActiveSubstanceCollection();

                            while (dataAccessReaderResult.Read())
                            {
                                lookupActiveSubstance = new LookupActiveSubstance();
                                lookupActiveSubstance.Id = dataAccessReaderResult.GetGuidValue("Id");
                                lookupActiveSubstance.Name = dataAccessReaderResult.GetStringValue("Name");
                                lookupActiveSubstance.Code = dataAccessReaderResult.GetStringValue("Code");

                                // MaxQuantity may be null. ConvertToReferenceUnit receives it
                                // together with the plot surface unit and the conversion table,
                                // and the resulting unit is stored next to it.
                                lookupActiveSubstance.MaxPlotQuantity = CommonUnitRuleDalService.ConvertToReferenceUnit(plotKindSurfaceUnitSettingsId, dataAccessReaderResult.GetNullableValue<decimal>("MaxQuantity"), unitConversions);
                                lookupActiveSubstance.MaxPlotQuantityUnitId = plotKindSurfaceUnitSettingsId;
                                // A row is tagged Referential when its domain is the one returned
                                // by GetLanlavikDomain. Every other row is tagged User.
                                lookupActiveSubstance.DataKind = dataAccessReaderResult.GetValue<int>("DomainId") == currentDomain ? DataKinds.Referential : DataKinds.User;

                                result.Add(lookupActiveSubstance);
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Value is null when reading did not take place, and holds a collection, possibly
            // empty, otherwise.
            businessResult.Value = result;

            return businessResult;
        }

        #endregion LoadActiveSubstances

        #region LoadDvpKinds

        /// <summary>
        /// Charge la liste des stades végétatifs
        /// </summary>
        /// <returns>Résultat métier, avec la liste des stades végétatifs</returns>
        public BusinessResult<List<LookupDvpKind>> LoadDvpKinds()
        {
            // Value is created up front, so a query with no rows still returns an empty list.
            BusinessResult<List<LookupDvpKind>> businessResult = new BusinessResult<List<LookupDvpKind>>();
            businessResult.Value = new List<LookupDvpKind>();

            using (DataAccessSession session = new DataAccessSession(null, businessResult))
            {
                // Resource.Text is selected before the join is appended, so the alias passed to
                // GetResourceStringJoin must stay "Resource".
                string query = "SELECT PV_System.DVPKind.Id, PV_System.DVPKind.Code, PV_System.DVPKind.Distance, Resource.Text FROM pv_system.DVPKind";

                bool hasResourceString;
                // This overload also names the NameResourceId column used for the translated text.
                // No ORDER BY is added, so stages come back in the order SQL Server returns them.
                query += SqlQueryService.GetResourceStringJoin("PV_System.DVPKind", "Resource", "NameResourceId", out hasResourceString);

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                {
                    while (dataAccessReaderResult.Read())
                    {
                        LookupDvpKind data = new LookupDvpKind
                        {
                            Id = SqlQueryService.GetInt32FromDataReader(dataAccessReaderResult, "Id"),
                            Code = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "Code"),
                            Name = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "Text"),
                            Distance = SqlQueryService.GetInt32FromDataReader(dataAccessReaderResult, "Distance")

                        };
                        businessResult.Value.Add(data);
                    }
                }

                // The session is completed only without violations. The list is returned either
                // way.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion LoadDvpKinds

        #region LoadFertilizerMaterials

        /// <summary>
        /// Charge la liste des matières fertilisantes Cuaderno à partir du Siex
        /// </summary>
        /// <returns>Résultat métier, avec la liste des matières fertilisantes</returns>
        public BusinessResult<List<LookupFertilizerMaterial>> LoadFertilizerMaterials()
        {
            // Value is created before the query, so no rows gives an empty list rather than null.
            BusinessResult<List<LookupFertilizerMaterial>> businessResult = new BusinessResult<List<LookupFertilizerMaterial>>();
            businessResult.Value = new List<LookupFertilizerMaterial>();

            using (DataAccessSession session = new DataAccessSession(null, businessResult))
            {
                // Every row of the materials table is read, with no domain restriction and no
                // ordering.
                string query = @"SELECT CFM.Id, CFM.SiexCode, CFM.Name FROM PV_System.CuadernoFertilizerMaterial CFM;";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                {
                    while (dataAccessReaderResult.Read())
                    {
                        // Id is read as a small integer, the same width that ReadSupply uses for
                        // CuadernoFertilizerMaterialId.
                        LookupFertilizerMaterial data = new LookupFertilizerMaterial()
                        {
                            Id = SqlQueryService.GetSmallIntFromDataReader(dataAccessReaderResult, "Id"),
                            SiexCode = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "SiexCode"),
                            Name = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "Name")
                        };
                        businessResult.Value.Add(data);
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }
        #endregion LoadFertilizerMaterials

        #region LoadFertilizerTypes

        /// <summary>
        /// Charger la liste des Lookup FertilizerType
        /// </summary>
        /// <returns>BusinessResult</returns>
        public BusinessResult<List<LookupFertilizerType>> LoadFertilizerTypes()
        {
            // Returns every fertilizer type as id and code.
            BusinessResult<List<LookupFertilizerType>> businessResult = new BusinessResult<List<LookupFertilizerType>>();
            using (DataAccessSession session = new DataAccessSession(null, businessResult))
            {

                string query = @"SELECT Id, Code FROM PV_System.FertilizerType ; ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                {
                    // Value is created only once the reader is open, so an error while opening it
                    // leaves Value null.
                    businessResult.Value = new List<LookupFertilizerType>();
                    while (dataAccessReaderResult.Read())
                    {
                        LookupFertilizerType lookupFertilizerType = new LookupFertilizerType()
                        {
                            Id = SqlQueryService.GetSmallIntFromDataReader(dataAccessReaderResult, "Id"),
                            Code = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "Code")
                        };
                        businessResult.Value.Add(lookupFertilizerType);
                    }
                }
                // The session is completed only when no violation was recorded while reading.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }
        #endregion LoadFertilizerTypes
    }
}

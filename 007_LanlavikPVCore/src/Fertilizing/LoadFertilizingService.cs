/*
 * Loads read-only fertilization reference data from SQL Server into lookup collections: list
 * values and groups keyed by kind, botanical species, nitrogen balance developments, ceiling modes
 * and ceilings, fertilizer delivery notes, fodder kinds and methanation kinds, plus plot id
 * mappings on PV.FertiPlot. Each loader builds its SQL text piece by piece from the filter, then
 * adds parameters under the very same conditions, so every optional clause and its parameter must
 * be changed together. The older loaders open their own Connect and either pass SQL errors to a
 * handler that fills the BusinessResult before returning null, or swallow every exception and
 * return null. The newer ones run inside a DataAccessSession built on the BusinessResult and
 * complete it only on success. LoadFertiListDatas and LoadFertiGroups depend on their ORDER BY to
 * cut the sorted rows into one collection per kind.
 */
namespace Lanlavik.PV.Core.Fertilizing
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
    using Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote;
    using Lanlavik.PV.Common.Fertilizing.Fodder;
    using Lanlavik.PV.Common.Fertilizing.Methanation;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Engine.Fertilizing;
    using Lanlavik.Progiciel.Data;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Class LoadFertilizingService.
    /// </summary>
    public class LoadFertilizingService : ILoadFertilizingService, Lanlavik.ServiceModel.IServiceBase
    {
        /// <inheritdoc />
        public Dictionary<FertiListDataKind, LookupFertiListDataCollection> LoadFertiListDatas(LookupFertiListDataFilter lookupFertiListDataFilter, out BusinessResult businessResult)
        {
            // Initialiser fonction
            businessResult = new BusinessResult();
            // Paramètres obligatoires
            ParameterHelper.CheckNullParameter(lookupFertiListDataFilter.LoadingLevel, "LoadingLevel");
            // The loading level decides which filter field must be present:
            // LookupWithSpecificValue needs IdsToLoad and ByCriteria needs FilterValue. Any other
            // level skips both checks and later adds neither the id nor the name clause, so every
            // list value of the domain, limited only by the optional kind filter, is returned.
            if (lookupFertiListDataFilter.LoadingLevel == LoadingLevel.LookupWithSpecificValue)
            {
                ParameterHelper.CheckNullParameter(lookupFertiListDataFilter.IdsToLoad, "IdsToLoad");
            }
            else if (lookupFertiListDataFilter.LoadingLevel == LoadingLevel.ByCriteria)
            {
                ParameterHelper.CheckNullParameter(lookupFertiListDataFilter.FilterValue, "FilterValue");
            }
            // Initialiser la liste de résultat
            Dictionary<FertiListDataKind, LookupFertiListDataCollection> fertiListDatas = null;
            // The connection lives only for this call; the using block closes it on every path,
            // including the early null return from the SqlException handler.
            using (Connect connect = new Connect())
            {
                connect.Open();
                // Requête de chargement des données
                string query = @" SELECT  PV.FertiListData.Id,
                                                    PV.FertiListData.Code,
                                                    PV.FertiListData.FertiListDataKindId";
                // The test is true unless every bit of OnlyLookup is set in FertiListInfoLevel, so
                // a level that only partly overlaps OnlyLookup still gets the extra columns. The
                // reader loop repeats exactly this test before reading Name, Value and ListOrder;
                // if the two tests drift apart, the reader asks for columns the query did not
                // select.
                if ((lookupFertiListDataFilter.FertiListInfoLevel & FertiListInfoLevel.OnlyLookup) != FertiListInfoLevel.OnlyLookup)
                {
                    // Value comes from PV.FertiReferenceData rows of the current or the Lanlavik
                    // domain whose first criterion holds the list item's Id cast to text and whose
                    // second criterion is NULL; TOP 1 keeps a single match, and the column is NULL
                    // when none exists.
                    query += @"    , 
                                                    PV.FertiListData.Name,
                                                    PV.FertiListData.ListOrder,
                                                    (	SELECT TOP 1 PV.FertiReferenceData.ReferenceValue
                                                        FROM PV.FertiReferenceData
                                                        WHERE PV.FertiReferenceData.DomainId IN (@DomainId, @LanlavikDomainId)
                                                        AND PV.FertiReferenceData.CriteriaValue1 = CAST(PV.FertiListData.Id AS NVARCHAR(200))
                                                        AND PV.FertiReferenceData.CriteriaValue2 IS NULL) AS Value";
                }

                // The list values themselves are always read from the Lanlavik domain. Only the
                // reference value subquery above also looks at the current domain.
                query += @" FROM    PV.FertiListData 
                                             WHERE   PV.FertiListData.DomainId = @LanlavikDomainId"; // Le domaine lanlavik doit toujours être utilisé
                // Kind filtering is optional: a null or empty FertiListDataKinds leaves out both
                // this clause and the @FertiListDataKindIds table parameter, which is added below
                // under the same test.
                if (lookupFertiListDataFilter.FertiListDataKinds != null && lookupFertiListDataFilter.FertiListDataKinds.Any())
                {
                    query += " AND PV.FertiListData.FertiListDataKindId IN (SELECT Id FROM @FertiListDataKindIds) ";
                }

                // ByCriteria matches on Name only; the text returned by GetCollate is appended
                // directly after the LIKE predicate, before the id clause and the ORDER BY.
                if (lookupFertiListDataFilter.LoadingLevel == LoadingLevel.ByCriteria)
                {
                    query += " AND PV.FertiListData.Name LIKE @FilterValue ";
                    query += SqlQueryService.GetCollate();
                }

                // Filtre sur la Liste des IDs
                if (lookupFertiListDataFilter.LoadingLevel == LoadingLevel.LookupWithSpecificValue)
                {
                    query += " AND PV.FertiListData.Id IN (SELECT Id FROM @IdsToLoad)";
                }

                // Sorting by kind is required by the grouping loop below: it opens a new
                // collection whenever the kind id changes, so rows of one kind must be contiguous,
                // otherwise a second Dictionary.Add for the same kind throws ArgumentException,
                // which the SqlException handler does not catch.
                query += " ORDER BY PV.FertiListData.FertiListDataKindId;";

                // Executer la commande
                try
                {
                    using (SqlCommand localCmd = connect.CreateSqlCommand(query))
                    {
                        localCmd.Parameters.Clear();
                        // @DomainId is always added, although only the Value subquery refers to
                        // it; @LanlavikDomainId is referenced both by the main WHERE clause and by
                        // the subquery.
                        localCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        localCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        if (lookupFertiListDataFilter.FertiListDataKinds != null && lookupFertiListDataFilter.FertiListDataKinds.Any())
                        {
                            // Each kind is turned into its database id by parsing the enum's
                            // string value as an invariant integer, so a kind whose string value
                            // is "4" is sent as 4; a string value that is not an integer makes
                            // int.Parse throw FormatException before the query runs.
                            var fertiListDataKindIds = lookupFertiListDataFilter.FertiListDataKinds.Select(item => int.Parse(EnumHelperPV.StringValueOf(item), CultureInfo.InvariantCulture)).ToList();
                            localCmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@FertiListDataKindIds", fertiListDataKindIds));
                        }

                        if (lookupFertiListDataFilter.LoadingLevel == LoadingLevel.ByCriteria)
                        {
                            localCmd.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupFertiListDataFilter.FilterValue));
                        }

                        if (lookupFertiListDataFilter.LoadingLevel == LoadingLevel.LookupWithSpecificValue)
                        {
                            // IdsToLoad was checked non-null at the start for this level, so the
                            // table parameter always has a source here.
                            localCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupFertiListDataFilter.IdsToLoad));
                        }

                        using (SqlDataReader reader = localCmd.ExecuteReader())
                        {
                            // Initialiser la liste de sortie
                            fertiListDatas = new Dictionary<FertiListDataKind, LookupFertiListDataCollection>();

                            // Parcourir les enregistrements renvoyées
                            string stringValue;
                            FertiListDataKind currentFertiListDataKind;
                            // Starting with null makes the first row always differ from the
                            // current id, so it always opens the first collection.
                            int? currentFertiListDataKindId = null;
                            LookupFertiListDataCollection currentDataList = null;
                            // Each row becomes one LookupFertiListData appended to the collection
                            // of its kind; Id, Code and kind are always filled, the remaining
                            // fields only when the extended columns were selected.
                            while (reader.Read())
                            {
                                LookupFertiListData fertiListData = new LookupFertiListData();

                                fertiListData.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                fertiListData.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                if ((lookupFertiListDataFilter.FertiListInfoLevel & FertiListInfoLevel.OnlyLookup) != FertiListInfoLevel.OnlyLookup)
                                {
                                    fertiListData.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                    stringValue = SqlQueryService.GetStringFromDataReader(reader, "Value");
                                    // Reference values are stored as text and parsed with the
                                    // invariant culture, so "12.5" becomes 12.5m; NULL or empty
                                    // text gives a null Value, and non-numeric text makes
                                    // Convert.ToDecimal throw FormatException, which escapes the
                                    // SqlException handler.
                                    if (!string.IsNullOrEmpty(stringValue))
                                    {
                                        fertiListData.Value = Convert.ToDecimal(stringValue, CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        fertiListData.Value = null;
                                    }

                                    fertiListData.Order = SqlQueryService.GetIntFromDataReader(reader, "ListOrder");
                                }

                                var fertiListDataKindId = SqlQueryService.GetIntFromDataReader(reader, "FertiListDataKindId");
                                // The kind id read from FertiListDataKindId is mapped back to the
                                // enum through its string value, the reverse of the parsing used
                                // to build the @FertiListDataKindIds parameter.
                                fertiListData.FertiListDataKind = EnumHelperPV.EnumValueOf<FertiListDataKind>(fertiListDataKindId.ToString(CultureInfo.InvariantCulture));

                                // Trace for kind ids 1, 1, 2: the first row opens a collection for
                                // kind 1, the second row reuses it, and the third row opens a
                                // collection for kind 2.
                                if (fertiListDataKindId != currentFertiListDataKindId)
                                {
                                    currentFertiListDataKind = EnumHelperPV.EnumValueOf<FertiListDataKind>(fertiListDataKindId.ToString(CultureInfo.InvariantCulture));
                                    fertiListDatas.Add(currentFertiListDataKind, new LookupFertiListDataCollection());
                                    currentDataList = fertiListDatas[currentFertiListDataKind];
                                }

                                currentDataList.Add(fertiListData);
                                // Remembering the id after adding keeps the next row's comparison
                                // aligned with the collection just used.
                                currentFertiListDataKindId = fertiListDataKindId;
                            }

                        }
                    }
                }
                catch (SqlException e)
                {
                    // The handler records the SQL error in businessResult and null is returned; a
                    // successful call always returns a dictionary, possibly empty, so null
                    // together with businessResult is how callers detect the failure.
                    new SqlDataExceptionHandlerFertiListData().Analyze(e, businessResult);
                    return null;
                }
            } // -> end using connect

            // Reached only after the reader loop completed, so the dictionary is never null here.
            return fertiListDatas;
        }

        #region  FertiGroup

        /// <inheritdoc />
        public Dictionary<FertiGroupKind, LookupFertiGroupCollection> LoadFertiGroups(LookupFertiGroupFilter lookupFertiGroupFilter, out BusinessResult businessResult)
        {
            // Initialiser fonction
            businessResult = new BusinessResult();
            // Paramètres obligatoires
            ParameterHelper.CheckNullParameter(lookupFertiGroupFilter.LoadingLevel, "LoadingLevel");
            // Same required-field rules as for list data: IdsToLoad for LookupWithSpecificValue,
            // FilterValue for ByCriteria, nothing extra for other levels.
            if (lookupFertiGroupFilter.LoadingLevel == LoadingLevel.LookupWithSpecificValue)
            {
                ParameterHelper.CheckNullParameter(lookupFertiGroupFilter.IdsToLoad, "IdsToLoad");
            }
            else if (lookupFertiGroupFilter.LoadingLevel == LoadingLevel.ByCriteria)
            {
                ParameterHelper.CheckNullParameter(lookupFertiGroupFilter.FilterValue, "FilterValue");
            }

            // Initialiser la liste de résultat
            Dictionary<FertiGroupKind, LookupFertiGroupCollection> fertiGroups = null;
            using (Connect connect = new Connect())
            {
                connect.Open();
                // Construction des filtres en fonction des types de groupe de fertilisation
                List<FertiGroupSourceKind> fertiGroupSourceKinds = new List<FertiGroupSourceKind>();
                List<int> fertiGroupKindsIds = new List<int>();
                // FertiGroupKinds is iterated without a null check. NotUsed entries, and kinds
                // whose master source kind is NotUsed, are skipped entirely and contribute neither
                // a table nor an id.
                foreach (FertiGroupKind fertiGroupKind in lookupFertiGroupFilter.FertiGroupKinds)
                {
                    if (fertiGroupKind != FertiGroupKind.NotUsed)
                    {
                        FertiGroupSourceKind fertiGroupSourceKind = EnumHelperPV.MasterEnumValueOf<FertiGroupSourceKind, FertiGroupKind>(fertiGroupKind);
                        if (fertiGroupSourceKind != FertiGroupSourceKind.NotUsed)
                        {
                            // Source kinds are deduplicated so that each table appears once in the
                            // UNION, while every accepted kind id is kept: two kinds sharing one
                            // source table produce a single SELECT filtered on both ids.
                            if (!fertiGroupSourceKinds.Contains(fertiGroupSourceKind))
                            {
                                fertiGroupSourceKinds.Add(fertiGroupSourceKind);
                            }

                            fertiGroupKindsIds.Add(int.Parse(EnumHelperPV.StringValueOf(fertiGroupKind), CultureInfo.InvariantCulture));
                        }
                    }
                }

                // When no kind survives the loop, fertiGroupSourceKinds is empty and the builder
                // returns only the ORDER BY clause; executing that text raises SqlException, so
                // the method ends through the handler with a null result.
                string query = GetLoadFertiGroupQuery(lookupFertiGroupFilter, fertiGroupSourceKinds);
                try
                {
                    using (SqlCommand localCmd = connect.CreateSqlCommand(query))
                    {
                        // Préparer la requête
                        localCmd.Parameters.Clear();
                        // Every UNION branch filters on @DomainId, and the parameter built here is
                        // the only domain parameter added to the command.
                        localCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        // The full id list goes into @FertiGroupKindsIds, which all UNION branches
                        // share, so each branch returns only rows whose FertiDataCriteriaId is one
                        // of the requested ids.
                        localCmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@FertiGroupKindsIds", fertiGroupKindsIds));
                        // Paramètres relatifs au niveau de chargement
                        if (lookupFertiGroupFilter.LoadingLevel == LoadingLevel.ByCriteria)
                        {
                            localCmd.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupFertiGroupFilter.FilterValue));
                        }
                        else if (lookupFertiGroupFilter.LoadingLevel == LoadingLevel.LookupWithSpecificValue)
                        {
                            localCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupFertiGroupFilter.IdsToLoad));
                        }

                        using (SqlDataReader reader = localCmd.ExecuteReader())
                        {
                            // Initialiser la liste de sortie
                            fertiGroups = new Dictionary<FertiGroupKind, LookupFertiGroupCollection>();
                            LookupFertiGroupCollection fertiGroupCollection = null;

                            // Parcourir les enregistrements renvoyées
                            LookupFertiGroup fertiGroup;
                            int fertiGroupKindId;
                            int? currentFertiGroupKindId = null;
                            while (reader.Read())
                            {
                                fertiGroup = new LookupFertiGroup();
                                fertiGroup.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                fertiGroup.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                // Min and Max carry stored values only for rows from the
                                // FertiGStageGroup branch; rows from the other tables come back
                                // with 0 for both.
                                fertiGroup.Min = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Min");
                                fertiGroup.Max = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Max");
                                fertiGroup.Order = SqlQueryService.GetIntFromDataReader(reader, "GroupOrder");

                                // The group kind comes from FertiDataCriteriaId, not from the
                                // source table, so rows from different tables with the same
                                // criterion end up in one collection as long as they are
                                // contiguous.
                                fertiGroupKindId = SqlQueryService.GetIntFromDataReader(reader, "FertiDataCriteriaId");
                                // As in LoadFertiListDatas, the null starting id makes the first
                                // row open the first collection, and each change of criterion id
                                // opens the next.
                                if (fertiGroupKindId != currentFertiGroupKindId)
                                {
                                    FertiGroupKind currentFertiGroupKind = EnumHelperPV.EnumValueOf<FertiGroupKind>(fertiGroupKindId.ToString(CultureInfo.InvariantCulture));
                                    fertiGroups.Add(currentFertiGroupKind, new LookupFertiGroupCollection());
                                    fertiGroupCollection = fertiGroups[currentFertiGroupKind];
                                }

                                fertiGroupCollection.Add(fertiGroup);
                                currentFertiGroupKindId = fertiGroupKindId;
                            } // -> end while
                        } // -> end using reader
                    }
                }
                catch (SqlException e)
                {
                    // The SQL error is analyzed into businessResult and null is returned; success
                    // always returns a dictionary, possibly empty.
                    new SqlDataExceptionHandlerFertiGroup().Analyze(e, businessResult);
                    return null;
                }
            } // -> end using connect

            return fertiGroups;
        }

        /// <summary>
        /// Generate a query for a list of FertiGroup
        /// </summary>
        /// <param name="lookupFertiGroupFilter">Filter values</param>
        /// <param name="fertiGroupSourceKinds">FertiGroupSourceKind</param>
        /// <returns>
        /// A string containing the query for a list of fertigroup
        /// </returns>
        private static string GetLoadFertiGroupQuery(LookupFertiGroupFilter lookupFertiGroupFilter, List<FertiGroupSourceKind> fertiGroupSourceKinds)
        {
            // Each source kind adds one SELECT branch with its own filters, and branches are
            // joined by UNION, which also drops rows identical across branches. For source kinds
            // [A, B] under ByCriteria the text reads: SELECT ... FROM PV.A WHERE ... AND PV.A.Name
            // LIKE @FilterValue plus the collate text, UNION, SELECT ... FROM PV.B WHERE ... AND
            // PV.B.Name LIKE @FilterValue plus the collate text, then ORDER BY
            // FertiDataCriteriaId.
            StringBuilder queryBuilder = new StringBuilder();
            // Construire la requête
            for (int index = 0; index < fertiGroupSourceKinds.Count; index++)
            {
                // The enum member name is used as the table name in the PV schema, so renaming a
                // FertiGroupSourceKind member changes the table the query reads.
                FertiGroupSourceKind kind = fertiGroupSourceKinds[index];
                // Only the FertiGStageGroup branch reads MinValue and MaxValue; the other branches
                // select literal zeros in their place so that every branch returns the same six
                // columns, as UNION requires.
                if (kind == FertiGroupSourceKind.FertiGStageGroup)
                {
                    queryBuilder.Append(string.Format(
                        CultureInfo.InvariantCulture,
                        @"  SELECT Id, FertiDataCriteriaId, Name, MinValue AS Min, MaxValue AS Max, GroupOrder
                                                            FROM PV.{0}
                                                            WHERE PV.{0}.FertiDataCriteriaId IN (SELECT Id FROM @FertiGroupKindsIds) 
                                                            AND PV.{0}.DomainId = @DomainId",
                        kind.ToString()));
                }
                else
                {
                    queryBuilder.Append(string.Format(
                        CultureInfo.InvariantCulture,
                        @"  SELECT Id, FertiDataCriteriaId, Name, 0 AS Min, 0 AS Max, GroupOrder
                                                            FROM PV.{0}
                                                            WHERE PV.{0}.FertiDataCriteriaId IN (SELECT Id FROM @FertiGroupKindsIds) 
                                                            AND PV.{0}.DomainId = @DomainId",
                        kind.ToString()));
                }


                // Si la recherche se fait sur plusieurs groupe 
                // le label est unique en mode recherche
                // mais pas forcement l'ID 
                // il faut donc ajouter le filtre sur curentKind 
                if (lookupFertiGroupFilter.LoadingLevel == LoadingLevel.ByCriteria)
                {
                    queryBuilder.Append(string.Format(
                        CultureInfo.InvariantCulture,
                        @" AND PV.{0}.Name LIKE @FilterValue ",
                        kind.ToString()));
                    queryBuilder.Append(SqlQueryService.GetCollate());
                }

                // Filtre sur le ou les ID à récupérer si on est en mode filtre sur ID
                if (lookupFertiGroupFilter.LoadingLevel == LoadingLevel.LookupWithSpecificValue)
                {
                    queryBuilder.Append(string.Format(
                        CultureInfo.InvariantCulture,
                        @" AND PV.{0}.Id IN (SELECT Id FROM @IdsToLoad)",
                        kind.ToString()));
                }

                // Si on a d'autre type de groupe à traiter on rajoute les unions
                if (index != fertiGroupSourceKinds.Count - 1)
                {
                    queryBuilder.Append(" UNION ");
                }
            }

            // Tri sur DataCriteria
            queryBuilder.Append(" ORDER BY FertiDataCriteriaId;");
            return queryBuilder.ToString();
        }
        #endregion FertiGroup

        #region FertiBotanicalSpecies

        /// <inheritdoc />
        public LookupFertiBotanicalSpeciesCollection LoadFertiBotanicalSpecies(LookupFertiBotanicalSpeciesFilter lookupFertiBotanicalSpeciesFilter, out BusinessResult businessResult)
        {
            // Only LoadingLevel is checked here; under LookupWithSpecificValue the Codes and
            // IdsToLoad filters are each optional, and any other level loads every species of the
            // domain.
            ParameterHelper.CheckNullParameter(lookupFertiBotanicalSpeciesFilter.LoadingLevel, "LoadingLevel");

            LookupFertiBotanicalSpeciesCollection lookupFertiBotanicalSpecies = null;
            businessResult = new BusinessResult();
            using (Connect connect = new Connect())
            {
                connect.Open();
                // The left joins can give a species one row per linked growth-stage row;
                // IsInGpeStadeCAU is 1 when the species has at least one row in
                // PV.FertiGStageGroup_GrowthStage of the same domain and 0 otherwise. Because the
                // flag is identical on all rows of one species, DISTINCT leaves exactly one row
                // per species.
                string query = @"   SELECT DISTINCT PV.FertiBotanicalSpecies.Id,
                                                                    PV.FertiBotanicalSpecies.Name,
                                                                    PV.FertiBotanicalSpecies.Code,
                                                                    CAST((SELECT 
                                                                       CASE 
                                                                          WHEN FertiGStageGroup_GrowthStage.FertiBotanicalSpeciesId IS NOT NULL THEN 1 
                                                                          ELSE  0 
                                                                       END) AS smallint) as IsInGpeStadeCAU 
                                                            FROM PV.FertiBotanicalSpecies
                                                                LEFT OUTER JOIN PV.FertiGStageGroup_GrowthStage ON FertiBotanicalSpecies.Id = FertiGStageGroup_GrowthStage.FertiBotanicalSpeciesId AND FertiBotanicalSpecies.DomainId = FertiGStageGroup_GrowthStage.DomainId
                                                                LEFT OUTER JOIN PV.FertiGrowthStageGroup ON FertiGStageGroup_GrowthStage.FertiGrowthStageGroupId = FertiGrowthStageGroup.Id AND FertiGStageGroup_GrowthStage.DomainId = FertiGrowthStageGroup.DomainId AND FertiGrowthStageGroup.FertiDataCriteriaId = @GrowthStageGpCriteriaId 
                                                            WHERE PV.FertiBotanicalSpecies.DomainId = @DomainId ";

                // With both lists given, the two clauses are combined with AND, so a species must
                // match a listed code and a listed id; with neither list given, this level returns
                // every species just like the other levels.
                if (lookupFertiBotanicalSpeciesFilter.LoadingLevel == LoadingLevel.LookupWithSpecificValue)
                {
                    if (lookupFertiBotanicalSpeciesFilter.Codes != null && lookupFertiBotanicalSpeciesFilter.Codes.Any())
                    {
                        query += " AND PV.FertiBotanicalSpecies.Code IN (SELECT code FROM @FertiBotanicalSpeciesCodes) ";
                    }

                    if (lookupFertiBotanicalSpeciesFilter.IdsToLoad != null && lookupFertiBotanicalSpeciesFilter.IdsToLoad.Any())
                    {
                        query += " AND PV.FertiBotanicalSpecies.Id IN (SELECT Id FROM @IdsToLoad) ";
                    }
                }

                // Executer la commande
                try
                {
                    using (SqlCommand localCmd = connect.CreateSqlCommand(query))
                    {
                        localCmd.Parameters.Clear();
                        localCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        // @GrowthStageGpCriteriaId is the database id of
                        // FertiGroupKind.GrowthStageGroup, obtained by parsing its string value
                        // with the invariant culture.
                        localCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@GrowthStageGpCriteriaId", Convert.ToInt32(EnumHelperPV.StringValueOf(FertiGroupKind.GrowthStageGroup), CultureInfo.InvariantCulture)));

                        if (lookupFertiBotanicalSpeciesFilter.LoadingLevel == LoadingLevel.LookupWithSpecificValue)
                        {
                            if (lookupFertiBotanicalSpeciesFilter.Codes != null && lookupFertiBotanicalSpeciesFilter.Codes.Any())
                            {
                                // The codes table parameter and the id table parameter are added
                                // under the same tests that added their clauses above, so a clause
                                // never lacks its parameter.
                                localCmd.Parameters.Add(SqlQueryService.CreateStringTableParameter("@FertiBotanicalSpeciesCodes", lookupFertiBotanicalSpeciesFilter.Codes));
                            }

                            if (lookupFertiBotanicalSpeciesFilter.IdsToLoad != null && lookupFertiBotanicalSpeciesFilter.IdsToLoad.Any())
                            {
                                localCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupFertiBotanicalSpeciesFilter.IdsToLoad));
                            }
                        }

                        using (SqlDataReader reader = localCmd.ExecuteReader())
                        {
                            // Initialiser la liste de sortie
                            lookupFertiBotanicalSpecies = new LookupFertiBotanicalSpeciesCollection();

                            // Parcourir les enregistrements renvoyées
                            LookupFertiBotanicalSpecies botanicalSpecies = null;
                            while (reader.Read())
                            {
                                botanicalSpecies = new LookupFertiBotanicalSpecies();
                                botanicalSpecies.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                botanicalSpecies.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                botanicalSpecies.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                // The flag column is cast to smallint in SQL, so it is read as a
                                // small integer and widened to int.
                                botanicalSpecies.IsInGpeStadeCAU = (int)SqlQueryService.GetSmallIntFromDataReader(reader, "IsInGpeStadeCAU");

                                lookupFertiBotanicalSpecies.Add(botanicalSpecies);
                            } // -> end while
                        } // -> end using reader
                    }
                }
                catch
                {
                    // Any exception, SQL or not, is swallowed and null is returned while
                    // businessResult keeps its initial state, so the null collection is the only
                    // sign of failure.
                    return null;
                }
            } // -> end using connect

            return lookupFertiBotanicalSpecies;
        }
        #endregion FertiBotanicalSpecies

        #region NBalanceDevelopments
        /// <inheritdoc />
        public NBalanceStartDevelopmentCollection LoadNBalanceStartDevelopments(out BusinessResult businessResult)
        {
            // Reads every opening balance development of the domain parameter, with no filter and
            // no ORDER BY, so rows come in the order SQL Server returns them.
            NBalanceStartDevelopmentCollection collection = null;
            businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();
                string query = @"SELECT   
                                                            PV_System.OpeningBalanceDevelopment.Id,
                                                            PV_System.OpeningBalanceDevelopment.Development,
                                                            PV_System.OpeningBalanceDevelopment.ImageResourceId
                                                        FROM PV_System.OpeningBalanceDevelopment
                                                        WHERE PV_System.OpeningBalanceDevelopment.DomainId = @DomainId ";

                try
                {
                    using (SqlCommand localCmd = connect.CreateSqlCommand(query))
                    {
                        localCmd.Parameters.Clear();
                        localCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                        using (SqlDataReader reader = localCmd.ExecuteReader())
                        {
                            // Initialiser la liste de sortie
                            collection = new NBalanceStartDevelopmentCollection();
                            while (reader.Read())
                            {
                                NBalanceStartDevelopment development = new NBalanceStartDevelopment();
                                // Id and Development are read as integers and ImageResourceId as a
                                // string; no value is transformed.
                                development.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                development.ImageResourceId = SqlQueryService.GetStringFromDataReader(reader, "ImageResourceId");
                                development.Development = SqlQueryService.GetIntFromDataReader(reader, "Development");

                                collection.Add(development);
                            } // -> end while
                        } // -> end reader
                    }
                }
                catch
                {
                    // As with botanical species, any exception gives null with businessResult left
                    // in its initial state.
                    return null;
                }
            } // -> end connect

            return collection;
        }
        #endregion NBalanceDevelopments

        /// <inheritdoc />
        public Dictionary<KeyValuePair<Guid, Guid>, List<Guid>> GetFertiPlotIdsSortedByHarvestYearFarm(List<Guid> plotIds, Connect connect, BusinessResult businessResult)
        {
            // The shared helper receives the PV.FertiPlot table and its Id, HarvestYearId, FarmId
            // and PlotId columns and builds the grouped dictionary itself; this method adds no
            // checks and runs on the caller's connection.
            return new CommonRuleService().GetIdsSortedBy2Elements(plotIds, "PV.FertiPlot", "Id", "HarvestYearId", "FarmId", "PlotId", connect, businessResult);
        }

        /// <inheritdoc />
        public Dictionary<Guid, Guid> GetFertiPlotIds(List<Guid> plotIds, Connect connect, BusinessResult businessResult)
        {
            // plotIds must not be null; the lookup runs on the caller's connection and reports
            // through the caller's businessResult.
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            // PlotId then Id is the column order passed here; GetPlotIds below passes the same two
            // columns the other way round, so the two methods map in opposite directions.
            return new CommonRuleService().GetValues<Guid>(plotIds, "PV.FertiPlot", "PlotId", "Id", connect, businessResult);
        }

        /// <inheritdoc />
        public Dictionary<Guid, Guid> GetPlotIds(List<Guid> fertiPlotIds, Connect connect, BusinessResult businessResult)
        {
            // fertiPlotIds must not be null; the lookup mirrors GetFertiPlotIds with the column
            // order reversed.
            ParameterHelper.CheckNullParameter(fertiPlotIds, "fertiPlotIds");

            return new CommonRuleService().GetValues<Guid>(fertiPlotIds, "PV.FertiPlot", "Id", "PlotId", connect, businessResult);
        }

        /// <summary>
        /// Gets the plot ids.
        /// </summary>
        /// <param name="farmId">The farm id.</param>
        /// <param name="harvestYearId">The harvest year id.</param>
        /// <param name="connect">The connect.</param>
        /// <exception cref="System.ArgumentNullException">
        /// farmId
        /// or
        /// harvestYearId
        /// </exception>
        public static BusinessResult<List<Guid>> GetPlotIds(Guid farmId, Guid harvestYearId, Connect connect)
        {
            // After both ids are checked, the query returns the PlotId of each FertiPlot row of
            // the domain parameter for that farm and harvest year; no ORDER BY is applied.
            ParameterHelper.CheckNullParameter(farmId, "farmId");

            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");

            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();
            string queryGetFertiPlotIds = @"  SELECT PV.FertiPlot.PlotId AS PlotId
                        FROM PV.FertiPlot
                        WHERE PV.FertiPlot.DomainId = @DomainId
                        AND PV.FertiPlot.FarmId = @FarmId
                        AND PV.FertiPlot.HarvestYearId = @HarvestYearId;";

            // The transaction scope option is derived from connect, and GetConnectLocal yields the
            // connection to use; DisposeConnectLocal in the finally block releases it on every
            // path, including exceptions other than SqlException, which propagate.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    var plotIds = new List<Guid>();
                    using (SqlCommand selectCommand = connectLocal.CreateSqlCommand(queryGetFertiPlotIds))
                    {
                        selectCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        selectCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        selectCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                        using (SqlDataReader reader = selectCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                plotIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "PlotId"));
                            }
                        }
                    }

                    // Value is set only after the reader finished, so on a SqlException it stays
                    // at its default and businessResult holds the handler's analysis instead.
                    businessResult.Value = plotIds;
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerFertiPlot().Analyze(e, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                // The scope is completed only on success; on failure it is disposed without
                // Complete.
                if (businessResult.IsSuccess)
                {
                    scope.Complete();
                }
            }

            return businessResult;
        }

        #region CEILING

        /// <summary>
        /// Returns every calculation mode of the Lanlavik domain ordered by Id, with Name and
        /// Description coming from resource-string expressions.
        /// </summary>
        public BusinessResult<LookupFertiCeilingCalculModeCollection> LoadFertiCeilingCalculModes(LookupFertiCeilingCalculModeFilter filter)
        {
            BusinessResult<LookupFertiCeilingCalculModeCollection> businessResult = new BusinessResult<LookupFertiCeilingCalculModeCollection>();
            LookupFertiCeilingCalculModeCollection collection = new LookupFertiCeilingCalculModeCollection();

            // Récupération de l'LanlavikDomainId
            var lanlavikDomainId = PVContextService.GetLanlavikDomain(out BusinessResult lanlavikDomainIdBusinessResult);
            businessResult.Merge(lanlavikDomainIdBusinessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            using (var scope = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(businessResult))
            {
                // GetResourceString supplies the SELECT expressions that the reader later reads as
                // Name and Description, so the aliases passed here and the names read below must
                // stay equal.
                string query = @"
                    SELECT PV_System.FertiCeilingCalculMode.Id, " + SqlQueryService.GetResourceString("PV_System.FertiCeilingCalculMode.NameResourceId", "Name") + ", " + SqlQueryService.GetResourceString("PV_System.FertiCeilingCalculMode.DescriptionResourceId", "Description") + @"
                    FROM PV_System.FertiCeilingCalculMode
                    WHERE PV_System.FertiCeilingCalculMode.DomainId = @LanlavikDomainId
                    ORDER BY PV_System.FertiCeilingCalculMode.Id ;";
                using (var command = scope.CreateSqlCommand(query))
                {
                    command.SetParam("@LanlavikDomainId", lanlavikDomainId);

                    // Success is checked right after ExecuteReader; if the session has recorded a
                    // failure the method returns before reading, leaving Value unset, and the
                    // session is disposed without Complete.
                    var reader = command.ExecuteReader();
                    if (!businessResult.IsSuccess)
                    {
                        return businessResult;
                    }

                    while (reader.Read())
                    {
                        LookupFertiCeilingCalculMode item = new LookupFertiCeilingCalculMode
                        {
                            Id = reader.GetValue<int>("Id"),
                            Name = reader.GetStringValue("Name"),
                            Description = reader.GetStringValue("Description")
                        };
                        collection.Add(item);
                    }
                }

                // Value is assigned only together with Complete, so a failed load returns a result
                // without a collection.
                if (businessResult.IsSuccess)
                {
                    scope.Complete();
                    businessResult.Value = collection;
                }
            }

            return businessResult;
        }

        /// <inheritdoc/>
        public BusinessResult<LookupFertiCeilingCollection> LoadFertiCeilings(LookupFertiCeilingFilter filter)
        {
            // Lists every ceiling of the domain from GetCurrentDomainId with the name of its
            // specification; a ceiling with no Specification row of the same domain is dropped by
            // the inner join.
            LookupFertiCeilingCollection retval = null;
            BusinessResult<LookupFertiCeilingCollection> businessResult = new BusinessResult<LookupFertiCeilingCollection>();
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<LookupFertiCeilingCollection>>(businessResult))
            {
                string query = @"SELECT PV.FertiCeiling.Id,
										PV.Specification.Name
									FROM PV.FertiCeiling
                                    INNER JOIN PV.Specification ON PV.Specification.Id = PV.FertiCeiling.SpecificationId AND PV.Specification.DomainId = PV.FertiCeiling.DomainId
									WHERE PV.FertiCeiling.DomainId = @DomainId;";
                using (var command = scope.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (var reader = command.ExecuteReader())
                    {
                        retval = new LookupFertiCeilingCollection();
                        while (reader.Read())
                        {
                            LookupFertiCeiling item = new LookupFertiCeiling();
                            item.Id = reader.GetGuidValue("Id");
                            item.Name = reader.GetStringValue("Name");

                            retval.Add(item);
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    scope.Complete();
                }
            }

            // Value is assigned whether or not the session succeeded; it remains null when the
            // reader was never created.
            businessResult.Value = retval;
            return businessResult;
        }

        #endregion CEILING

        #region FERTILIZER DELIVERY NOTE

        /// <inheritdoc/>
        public BusinessResult<LookupFertilizerDeliveryNoteCollection> LoadFertilizerDeliveryNotes(LookupFertilizerDeliveryNoteFilter filter)
        {
            LookupFertilizerDeliveryNoteCollection collection = null;
            BusinessResult<LookupFertilizerDeliveryNoteCollection> businessResult = new BusinessResult<LookupFertilizerDeliveryNoteCollection>();

            // A null filter skips the query altogether and returns a BusinessResult whose Value
            // was never set.
            if (filter != null)
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    // QUANTITY is the stored quantity divided by the unit's conversion factor, so
                    // 2000 with a conversion of 1000 gives 2; UNIT is the resource symbol, falling
                    // back to PV.Unit.Symbol when that expression is NULL.
                    string query = @"  SELECT
                                                                            PV.FertilizerDeliveryNote.Id AS ID,
                                                                            PV.FertilizerDeliveryNote.DeliveryDate AS DELIVERY_DATE,
                                                                            PV.FertilizerDeliveryNote.Code AS CODE, 
                                                                            PV.FertilizerDeliveryNote.FarmGroupId AS FARMGROUP_ID,
                                                                            Producer.Name AS PRODUCER_NAME,
                                                                            Receiver.Name AS RECEIVER_NAME,
                                                                            PV.Supply.Name AS SUPPLY_NAME,
                                                                            ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) AS UNIT,
                                                                            (PV.FertilizerDeliveryNote.Quantity / PV.Unit.Conversion) AS QUANTITY
                                                                        FROM 
                                                                            PV.FertilizerDeliveryNote
                                                                            INNER JOIN PV.Third AS Producer ON (PV.FertilizerDeliveryNote.DomainId = Producer.DomainId AND PV.FertilizerDeliveryNote.ProducerId = Producer.Id) ";

                    // The third-kind joins are added only when FarmIds is given, and the WHERE
                    // clause below refers to them only in that same case; adding one without the
                    // other breaks the query.
                    if (!filter.FarmIds.IsNullOrEmpty())
                    {
                        query += @"         INNER JOIN PV.Third_ThirdKind AS Producer_ThirdKind ON (Producer.DomainId = Producer_ThirdKind.DomainId AND Producer.Id = Producer_ThirdKind.ThirdId) ";
                    }

                    query += @"             INNER JOIN PV.Third AS Receiver ON (PV.FertilizerDeliveryNote.DomainId = Receiver.DomainId AND PV.FertilizerDeliveryNote.ReceiverId = Receiver.Id) ";

                    if (!filter.FarmIds.IsNullOrEmpty())
                    {
                        query += @"         INNER JOIN PV.Third_ThirdKind AS Receiver_ThirdKind ON (Receiver.DomainId = Receiver_ThirdKind.DomainId AND Receiver.Id = Receiver_ThirdKind.ThirdId) ";
                    }

                    // Supply and Unit are left joins, so a note without a matching fertilizer
                    // still appears, with NULL fertilizer name, unit and quantity.
                    query += @"             LEFT OUTER JOIN PV.Supply ON (PV.FertilizerDeliveryNote.DomainId = PV.Supply.DomainId AND PV.FertilizerDeliveryNote.FertilizerId = PV.Supply.Id)
                                                                            LEFT OUTER JOIN PV.Unit ON (PV.Supply.UnitId = PV.Unit.Id)
                                                                        
									                                    WHERE 
                                                                            PV.FertilizerDeliveryNote.DomainId = @DomainId ";
                    // The id filter is optional; without IdsToLoad, all notes matching the farm
                    // group and harvest year are returned.
                    if (!filter.IdsToLoad.IsNullOrEmpty())
                    {
                        query += @" AND
                                                                        PV.FertilizerDeliveryNote.Id IN (SELECT Id FROM @FertilizerDeliveriesNotes ) ";
                    }

                    // With FarmIds given, producer and receiver must both carry the farm third
                    // kind, and at least one of the two must be in FarmIds.
                    if (!filter.FarmIds.IsNullOrEmpty())
                    {
                        query += @" AND
                                                                        Producer_ThirdKind.ThirdKindId = @ThirdKindId
                                                                    AND
                                                                        Receiver_ThirdKind.ThirdKindId = @ThirdKindId 
                                                                    AND 
                                                                        ( Producer.Id IN  (Select Id FROM @FarmIds) OR Receiver.Id IN (Select Id FROM @FarmIds)) ";
                    }

                    // FarmGroupIds and HarvestYearId always filter the result, whatever else the
                    // filter holds. The GROUP BY covers every column the SELECT uses, so it acts
                    // as a DISTINCT over the joined rows.
                    query += @"     AND
                                                                        PV.FertilizerDeliveryNote.FarmGroupId IN (Select Id FROM @FarmGroupIds)
                                                                    AND 
                                                                        PV.FertilizerDeliveryNote.HarvestYearId = @HarvestYearId
                                                            GROUP BY PV.FertilizerDeliveryNote.Id, PV.FertilizerDeliveryNote.DeliveryDate, PV.FertilizerDeliveryNote.Code, Producer.Name, Receiver.Name, PV.Supply.Name, PV.Unit.SymbolResourceId, PV.Unit.Symbol, PV.FertilizerDeliveryNote.Quantity, PV.Unit.Conversion, PV.FertilizerDeliveryNote.FarmGroupId;  ";
                    try
                    {
                        using (SqlCommand localCmd = connect.CreateSqlCommand(query))
                        {
                            localCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            if (!filter.IdsToLoad.IsNullOrEmpty())
                            {
                                localCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerDeliveriesNotes", filter.IdsToLoad));
                            }

                            if (!filter.FarmIds.IsNullOrEmpty())
                            {
                                // @ThirdKindId is the database id of ThirdKinds.Farm, parsed from
                                // its string value; the same parameter serves both the producer
                                // and the receiver third-kind checks.
                                localCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ThirdKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(ThirdKinds.Farm), CultureInfo.InvariantCulture)));
                                localCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
                            }

                            // @FarmGroupIds and @HarvestYearId are added unconditionally because
                            // the WHERE clause always references them.
                            localCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.FarmGroupIds));
                            localCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));

                            using (SqlDataReader reader = localCmd.ExecuteReader())
                            {
                                collection = new LookupFertilizerDeliveryNoteCollection();
                                while (reader.Read())
                                {
                                    var deliveryNote = new LookupFertilizerDeliveryNote();
                                    deliveryNote.Id = SqlQueryService.GetGuidFromDataReader(reader, "ID");
                                    deliveryNote.DeliveryDate = SqlQueryService.GetNullableDateFromDataReader(reader, "DELIVERY_DATE", DateTimeKind.Unspecified);
                                    deliveryNote.Code = SqlQueryService.GetStringFromDataReader(reader, "CODE");
                                    deliveryNote.FarmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FARMGROUP_ID");
                                    deliveryNote.ProducerName = SqlQueryService.GetStringFromDataReader(reader, "PRODUCER_NAME");
                                    deliveryNote.ReceiverName = SqlQueryService.GetStringFromDataReader(reader, "RECEIVER_NAME");
                                    deliveryNote.FertilizerName = SqlQueryService.GetStringFromDataReader(reader, "SUPPLY_NAME");
                                    deliveryNote.Unit = SqlQueryService.GetStringFromDataReader(reader, "UNIT");
                                    // A QUANTITY read as -1 is stored as 0; any other value is
                                    // read a second time and stored as is.
                                    if (SqlQueryService.GetDecimalFromDataReader(reader, "QUANTITY") == -1)
                                    {
                                        deliveryNote.Quantity = 0;
                                    }
                                    else
                                    {
                                        deliveryNote.Quantity = SqlQueryService.GetDecimalFromDataReader(reader, "QUANTITY");
                                    }

                                    collection.Add(deliveryNote);
                                }
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        // The SQL error is analyzed into businessResult and Value is cleared
                        // before returning; the using block still closes the connection.
                        new SqlDataExceptionHandler<IDataReader>().Analyze(e, businessResult);
                        businessResult.Value = null;
                        return businessResult;
                    }
                }

                // Reached only without SqlException, so Value is a collection here, empty when no
                // note matches.
                businessResult.Value = collection;
            }

            return businessResult;
        }

        #endregion FERTILIZER DELIVERY NOTE

        #region Fodders

        /// <inheritdoc />
        public LookupFodderKindCollection LoadFodderKinds(LookupFodderKindFilter filter, out BusinessResult businessResult)
        {
            // Returns the fodder kinds of the domain parameter; under LookupWithSpecificValue with
            // AffectedFodderKindIds given, the listed ids are excluded rather than selected.
            businessResult = new BusinessResult();
            LookupFodderKindCollection result = new LookupFodderKindCollection();
            // The session records SQL errors in businessResult, and result is returned whether or
            // not the session succeeded, so callers must look at businessResult before trusting
            // the collection.
            using (DataAccessSession<SqlDataExceptionHandler<object>> scope = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                string query = @"
                    SELECT  PV.FodderKind.Id As Id
                            , PV.FodderKind.Name AS Name
                            , PV.FodderKind.Code As Code
                            , PV.FodderKind.StandardYield as StandardYield
                            , PV.FodderKind.N AS N
                            , PV.FodderKind.P AS P
                            , PV.FodderKind.FodderCodeId AS FodderCode
                    FROM PV.FodderKind
                    WHERE DomainId = @DomainId ";

                // filter is dereferenced without a null check. The exclusion clause and its
                // @FodderKindIds table parameter are added under this exact condition and must
                // stay in step.
                if (filter.LoadingLevel == LoadingLevel.LookupWithSpecificValue && filter.AffectedFodderKindIds != null)
                {
                    query += "AND PV.FodderKind.Id NOT IN (SELECT Id FROM @FodderKindIds)";
                }

                using (Lanlavik.Data.SqlClient.DataAccessCommand command = scope.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    if (filter.LoadingLevel == LoadingLevel.LookupWithSpecificValue && filter.AffectedFodderKindIds != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FodderKindIds", filter.AffectedFodderKindIds));
                    }

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL FodderCodeId becomes 0 through GetValueOrDefault and is cast
                            // to FodderCode as the enum value 0; StandardYield, N and P stay null
                            // when their columns are NULL.
                            result.Add(
                                new LookupFodderKind()
                                {
                                    Id = SqlQueryService.GetGuidFromDataReader(reader, "Id"),
                                    Name = SqlQueryService.GetStringFromDataReader(reader, "Name"),
                                    Code = SqlQueryService.GetStringFromDataReader(reader, "Code"),
                                    StandardYield = SqlQueryService.GetNullableIntFromDataReader(reader, "StandardYield"),
                                    N = SqlQueryService.GetNullableDecimalFromDataReader(reader, "N"),
                                    P = SqlQueryService.GetNullableDecimalFromDataReader(reader, "P"),
                                    FodderCode = (FodderCode)SqlQueryService.GetNullableIntFromDataReader(reader, "FodderCode").GetValueOrDefault()
                                });
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    // The session is completed only when no error was recorded.
                    scope.Complete();
                }
            }
            return result;
        }
        #endregion Fodders

        #region Methanation

        /// <inheritdoc />
        public BusinessResult<LookupOFAGMethanationKindCollection> LoadOFAGMethanationKinds(LookupOFAGMethanationKindFilter filter)
        {
            BusinessResult<LookupOFAGMethanationKindCollection> businessResult = new BusinessResult<LookupOFAGMethanationKindCollection>();
            // Value is created before the query, so the result always carries a collection,
            // holding whatever rows were read even when the session fails.
            businessResult.Value = new LookupOFAGMethanationKindCollection();
            using (DataAccessSession<SqlDataExceptionHandler<object>> scope = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // No ORDER BY is given, so the methanation kinds come back in the order SQL Server
                // returns them.
                string query = @"SELECT Id, 
                                        Name, 
                                        UnitId, 
                                        N, 
                                        P, 
                                        IsManageable 
                                FROM PV_System.OFAGMethanationKind 
                                WHERE DomainId = @DomainId ";

                using (Lanlavik.Data.SqlClient.DataAccessCommand command = scope.CreateSqlCommand(query))
                {
                    // The domain parameter is built by the Lanlavik helper, as for fodder kinds
                    // and ceiling modes.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // IsManageable is true only when the smallint column equals 1; 0, 2 or
                            // any other value gives false. N and P are read as non-nullable
                            // decimals, unlike the nullable reads used for fodder kinds.
                            businessResult.Value.Add(
                                new LookupOFAGMethanationKind()
                                {
                                    Id = reader.GetValue<int>("Id"),
                                    Name = reader.GetStringValue("Name"),
                                    UnitId = reader.GetGuidValue("UnitId"),
                                    N = reader.GetValue<decimal>("N"),
                                    P = reader.GetValue<decimal>("P"),
                                    IsManageable = SqlQueryService.GetSmallIntFromDataReader(reader, "IsManageable") == 1
                                });
                        }
                    }
                }

                // The session is completed only on success; Value is returned in either case.
                if (businessResult.IsSuccess)
                {
                    scope.Complete();
                }
            }
            return businessResult;
        }
        #endregion Methanation
    }
}

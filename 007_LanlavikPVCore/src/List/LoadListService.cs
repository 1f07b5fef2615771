/*
 * Loads lookup lists of botanical species and PAC crops from SQL Server for the current domain and
 * passes fertilizer crop loading on to FertiDalService. Each loader first checks that the filter
 * carries the values its loading level needs. It then builds SQL text piece by piece from the
 * filter's flags and binds only the parameters that text refers to, so the query builder and the
 * parameter setter must stay in step. Reader rows become lookup objects, and SQL errors are
 * reported through a BusinessResult out value or return.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Transactions;
using Connect = Lanlavik.Progiciel.Data.Connect;

namespace Lanlavik.PV.Core.List
{
    public partial class LoadListService : ServiceBase, ILoadListService
    {
        /// <summary>
        /// Checks the filter, builds a query scoped to the fixed Lanlavik domain, narrows it by the
        /// optional usage flags and the loading level, then maps each row to a
        /// LookupBotanicalSpecies. On a SqlException it returns null and puts the error in
        /// businessResult, so callers must check businessResult rather than rely on a non-null
        /// collection.
        /// </summary>
        public LookupBotanicalSpeciesCollection LoadBotanicalSpecies(LookupBotanicalSpeciesFilter lookupBotanicalSpeciesFilter, out BusinessResult businessResult)
        {
            LookupBotanicalSpeciesCollection lookupBotanicalSpeciesCollection = null;
            businessResult = new BusinessResult();

            // The filter itself is checked before its LoadingLevel is read, so a null filter fails
            // at its own name rather than on member access.
            ParameterHelper.CheckNullParameter(lookupBotanicalSpeciesFilter, "lookupBotanicalSpeciesFilter");
            ParameterHelper.CheckNullParameter(lookupBotanicalSpeciesFilter.LoadingLevel, "LoadingLevel");

            // Both key-based levels require IdsToLoad, but only FromList reads it further down.
            if (lookupBotanicalSpeciesFilter.LoadingLevel == LoadingLevel.FromList || lookupBotanicalSpeciesFilter.LoadingLevel == LoadingLevel.ByExistingKey)
            {
                ParameterHelper.CheckNullParameter(lookupBotanicalSpeciesFilter.IdsToLoad, "botanicalSpeciesIds");
            }

            if (lookupBotanicalSpeciesFilter.LoadingLevel == LoadingLevel.ByFilterValue)
            {
                ParameterHelper.CheckNullParameter(lookupBotanicalSpeciesFilter.FilterValue, "FilterValue");
            }

            // The using block disposes the connection on every exit path, including the early
            // return in the catch.
            using (Connect l_Connect = new Connect())
            {
                l_Connect.Open();

                // Species rows come from the shared system domain (@LanlavikDomainId), while image
                // rows match the species' own domain and preferred units come from the caller's
                // domain (@DomainId). The INNER JOIN drops species that have no image row. The
                // LEFT JOIN keeps species that have no unit setting, and their PreferentialUnitId
                // is then NULL.
                String query = @"  SELECT PV_System.BotanicalSpecies.Id
																		, PV.BotanicalSpecies_Image.ImageId
																		, PV_System.BotanicalSpecies.Name
																		, PV_System.BotanicalSpecies.Code
																		, PV_System.BotanicalSpecies.EDIBotanicalSpeciesCode
																		, PV_System.BotanicalSpecies.UnitId AS ReferentialUnitId
                                                        , PV_System.BotanicalSpecies.VegetalProductId AS DefaultVegetalProductId
																		, PV.BotaSpecSettings_BotaSpec.UnitId AS PreferentialUnitId
																FROM PV_System.BotanicalSpecies
                                                INNER JOIN PV.BotanicalSpecies_Image ON (PV.BotanicalSpecies_Image.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
                                                                                            AND PV.BotanicalSpecies_Image.DomainId = PV_System.BotanicalSpecies.DomainId)
																LEFT OUTER JOIN PV.BotaSpecSettings_BotaSpec
																ON (PV_System.BotanicalSpecies.Id = PV.BotaSpecSettings_BotaSpec.BotanicalSpeciesId AND PV.BotaSpecSettings_BotaSpec.DomainId = @DomainId)
																WHERE PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId ";

                // Keeps only species that appear in some seed of the caller's domain. The
                // parenthesis opened for the FarmGroupId test is closed, together with the EXISTS,
                // by the "))" appended below.
                if (lookupBotanicalSpeciesFilter.IsOnlySeedUsed)
                {
                    query += @"AND EXISTS ( 
																					SELECT 1 FROM PV.Seed
																					INNER JOIN PV.Variety ON PV.Variety.VarietyId = PV.Seed.VarietyId
																					INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Variety.VarietyId
																					WHERE PV.Variety.DomainId = @DomainId
																					AND PV.Harvest.DomainId = @DomainId
																					AND PV.Seed.DomainId = @DomainId
																					AND PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
																					AND (PV.Seed.FarmGroupId IS NULL "; //sémence universelle

                    // With no farm groups given, only seeds without a farm group count. With
                    // groups given, seeds of those groups count too, through a table-valued
                    // parameter.
                    if (lookupBotanicalSpeciesFilter.FarmGroupIds != null && lookupBotanicalSpeciesFilter.FarmGroupIds.Count > 0)
                    {
                        query += " OR PV.Seed.FarmGroupId in (SELECT id FROM @FarmGroupIds)";
                    }

                    query += @"))";
                }

                // Keeps only species used by at least one harvest in the caller's domain. Combined
                // with IsOnlySeedUsed, both EXISTS conditions must hold.
                if (lookupBotanicalSpeciesFilter.IsOnlyBotanicalSpeciesUsed)
                {
                    query += @"AND EXISTS ( 
																					SELECT 1 FROM PV.Harvest
																					WHERE PV.Harvest.DomainId = @DomainId
																					AND PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id)";
                }

                // Each branch adds the last WHERE condition and the terminating semicolon. Only
                // LoadingLevel.All adds an ORDER BY, so the other levels return rows in whatever
                // order the server chooses.
                switch (lookupBotanicalSpeciesFilter.LoadingLevel)
                {
                    case LoadingLevel.ByExistingKey:
                        query += "AND PV_System.BotanicalSpecies.Id = @Id;";
                        break;
                    case LoadingLevel.FromList:
                        query += "AND PV_System.BotanicalSpecies.Id in (@Ids);";
                        break;
                    case LoadingLevel.ByFilterValue:
                        query += "AND PV_System.BotanicalSpecies.Name like @FilterValue ";
                        // The collation clause is appended right after the LIKE so that it applies
                        // to the name comparison.
                        query += SqlQueryService.GetCollate();
                        query += ";";
                        break;
                    case LoadingLevel.All:
                        query += "ORDER BY Name;";
                        break;
                }

                try
                {
                    using (SqlCommand l_Cmd = l_Connect.CreateSqlCommand(query))
                    {
                        l_Cmd.Parameters.Clear();
                        // Both domain parameters are always needed because the base query refers
                        // to both, whatever the filter says.
                        l_Cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        l_Cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        // This condition must match the one that added "@FarmGroupIds" to the
                        // query text. If the table parameter is bound without the reference, or
                        // referenced without being bound, the command becomes invalid.
                        if (lookupBotanicalSpeciesFilter.IsOnlySeedUsed
                            && lookupBotanicalSpeciesFilter.FarmGroupIds != null
                            && lookupBotanicalSpeciesFilter.FarmGroupIds.Count > 0)
                        {
                            l_Cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupBotanicalSpeciesFilter.FarmGroupIds));
                        }

                        if (lookupBotanicalSpeciesFilter.LoadingLevel == LoadingLevel.FromList)
                        {
                            // For FromList the id list is not bound as a parameter. Instead the
                            // helper returns new command text built from the query, the "@Ids"
                            // placeholder and the ids, and that text replaces the command's text.
                            l_Cmd.CommandText = SqlQueryService.CreateIntListParameter(query, "@Ids", lookupBotanicalSpeciesFilter.IdsToLoad);
                        }

                        if (lookupBotanicalSpeciesFilter.LoadingLevel == LoadingLevel.ByFilterValue)
                        {
                            // The starts-with helper builds the LIKE value, so the user's text
                            // matches names that begin with it.
                            l_Cmd.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupBotanicalSpeciesFilter.FilterValue));
                        }

                        using (SqlDataReader l_Reader = l_Cmd.ExecuteReader())
                        {
                            // The collection is created only once the reader is open, so a
                            // successful query with no rows returns an empty collection, not null.
                            lookupBotanicalSpeciesCollection = new LookupBotanicalSpeciesCollection();
                            while (l_Reader.Read())
                            {
                                lookupBotanicalSpeciesCollection.Add(new LookupBotanicalSpecies
                                {
                                    Id = SqlQueryService.GetIntFromDataReader(l_Reader, "Id"),
                                    ImageId = SqlQueryService.GetGuidFromDataReader(l_Reader, "ImageId"),
                                    Name = SqlQueryService.GetStringFromDataReader(l_Reader, "Name"),
                                    Code = SqlQueryService.GetStringFromDataReader(l_Reader, "Code"),
                                    EDIBotanicalSpeciesCode = SqlQueryService.GetStringFromDataReader(l_Reader, "EDIBotanicalSpeciesCode"),
                                    CuadernoInfo = new BotanicalSpeciesCuadernoInfo
                                    {
                                        DefaultVegetalProductId = SqlQueryService.GetNullableSmallIntFromDataReader(l_Reader, "DefaultVegetalProductId")
                                    },
                                    UnitId = SqlQueryService.GetNullableGuidFromDataReader(l_Reader, "PreferentialUnitId") ?? SqlQueryService.GetGuidFromDataReader(l_Reader, "ReferentialUnitId"),
                                });
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    // The handler turns the SQL error into entries on businessResult. The method
                    // then returns null instead of throwing.
                    SqlDataExceptionHandler<BotanicalSpecies> l_SqlDataExceptionHandler = new SqlDataExceptionHandler<BotanicalSpecies>();
                    l_SqlDataExceptionHandler.Analyze(e, businessResult);
                    return null;
                }
            }
            return lookupBotanicalSpeciesCollection;
        }

        /// <summary>
        /// Passes the filter straight to FertiDalService.LoadFertiCrops with null as its second
        /// argument and returns that result as is.
        /// </summary>
        public BusinessResult<LookupFertiCropCollection> LoadFertiCrops(LookupFertiCropFilter lookupFertiCropFilter)
        {
            return FertiDalService.LoadFertiCrops(lookupFertiCropFilter, null);
        }

        /// <summary>
        /// Fails early when the filter lacks what its loading level needs: IdsToLoad for FromList
        /// and FilterValue for ByFilterValue.
        /// </summary>
        private static void LoadPACCropsCheckParameters(LookupPACCropFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "lookupPACCropFilter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "loadingLevel");

            if (filter.LoadingLevel == LoadingLevel.FromList)
            {
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "IdsToLoad");
            }

            if (filter.LoadingLevel == LoadingLevel.ByFilterValue)
            {
                ParameterHelper.CheckNullParameter(filter.FilterValue, "FilterValue");
            }
        }

        /// <summary>
        /// Builds the PAC crop query. Rows are flattened by LEFT JOINs, so one crop can yield
        /// several rows, one per linked botanical species or aspect, and LoadPACCropsReadData folds
        /// them back together. Every parameter referenced here must be bound by
        /// LoadPACCropsSetParameters under the same conditions.
        /// </summary>
        private static string BuildLoadPACCropsQuery(LookupPACCropFilter filter)
        {
            StringBuilder query = new StringBuilder();

            query.AppendLine(@"SELECT PACCrop.Id
, PACCrop.Name
, PACCrop.Code
, PACCrop.IsVarietyRequired
, PACCrop.StartingYear
, PACCrop.EndingYear
, PACCrop.AgriculturalSurfaceCategoryId
, PACCrop.PACSpecificationCategoryId
, PACCrop.PACSpecificationKindId
, PACCrop.DefaultPACSpecificationId
, PACCrop.NeedAdditionalData
, PACCropBS.BotanicalSpeciesId
, PACCrop_Aspect.AspectId
, PACCrop.PACEcoPlanCategoryId");

            // YearId is selected only when a harvest year is given, and LoadPACCropsReadData reads
            // that column only in the same case.
            if (filter.HarvestYearId.HasValue)
            {
                query.AppendLine(", HarvestYear.YearId");
            }

            query.AppendLine(@"FROM PV.PACCrop AS PACCrop");

            if (filter.HarvestYearId.HasValue)
            {
                // The join condition does not involve PACCrop, so it pairs every crop with the
                // single harvest year row to expose its YearId. If no HarvestYear row has that Id,
                // the query returns no rows at all.
                query.AppendLine(@"INNER JOIN PV.HarvestYear AS HarvestYear ON HarvestYear.Id = @HarvestYearId");
            }

            query.AppendLine(@"LEFT OUTER JOIN PV.PACCrop_BotanicalSpecies as PACCropBS ON PACCropBS.PACCropId = PACCrop.Id
LEFT OUTER JOIN PV.PACCrop_Aspect ON (PACCrop_Aspect.PACCropId = PACCrop.Id AND PACCrop_Aspect.DomainId = @DomainId)
WHERE PACCrop.DomainId = @LanlavikDomainId ");

            // FromList ignores validity years: any crop whose Id is in IdsToLoad is returned.
            if (filter.LoadingLevel == LoadingLevel.FromList)
            {
                query.AppendLine("AND PACCrop.Id IN (SELECT Id FROM @IdsToLoad)");
            }
            else
            {
                // When SelectedKeys is non-empty, the validity test is wrapped as "((validity) OR
                // Id IN selected)", so crops already chosen are still returned even when they are
                // no longer valid.
                if (!filter.SelectedKeys.IsNullOrEmpty())
                {
                    query.AppendLine("AND ((");
                }
                else
                {
                    query.AppendLine("AND");
                }

                // With a year, a crop is valid if it started on or before that year and has no end
                // or ends on or after it. For example, a crop starting at year N with no end is
                // kept for every year from N on. Without a year, only crops that have no ending
                // year are kept.
                if (filter.HarvestYearId.HasValue)
                {
                    query.AppendLine(@"PACCrop.StartingYear <= HarvestYear.YearId
AND (PACCrop.EndingYear IS NULL OR PACCrop.EndingYear >= HarvestYear.YearId)");
                }
                else
                {
                    query.AppendLine("PACCrop.EndingYear IS NULL");
                }

                if (!filter.SelectedKeys.IsNullOrEmpty())
                {
                    query.AppendLine(@") 
OR PACCrop.Id IN (SELECT Id FROM @PACCropIds)
)");
                }
            }

            // The collation clause applies to the LIKE on Name, and the following AppendLine calls
            // still start with AND, so the text stays valid.
            if (filter.LoadingLevel == LoadingLevel.ByFilterValue)
            {
                query.Append("AND Name LIKE @FilterValue ");
                query.Append(SqlQueryService.GetCollate());
            }

            if (filter.SecondaryPACCropOnly != null)
            {
                query.AppendLine(@"AND PACCrop.IsSecondary = @IsSecondary");
            }

            if (filter.InterPlantingCropOnly)
            {
                query.AppendLine(@"AND PACCrop.IsInterPlantingSpecification = @IsInterPlantingSpecification");
            }

            // Keeps only crops used by a plot of the caller's domain in the given harvest year.
            // The subquery refers to @HarvestYearId, which LoadPACCropsSetParameters binds only
            // when HarvestYearId has a value.
            if (filter.UsedInPlotOnly)
            {
                query.AppendLine(@"AND EXISTS (
SELECT 1
FROM PV.Plot
INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
WHERE PV.PlotPAC.PACCropId = PACCrop.Id
AND PV.Plot.DomainId = @DomainId
AND PV.Plot.HarvestYearId = @HarvestYearId");

                // With farms given, plots of those farms count. With a null or empty list, only
                // plots without a farm count.
                if (filter.FarmIds != null && filter.FarmIds.Count > 0)
                {
                    query.AppendLine("AND PV.Plot.FarmId IN (SELECT id FROM @FarmIds)");
                }
                else
                {
                    query.AppendLine("AND PV.Plot.FarmId IS NULL");
                }

                query.AppendLine(")");
            }

            // The ordering by name is the only sort the reader's grouping by Id depends on.
            query.AppendLine("ORDER BY PACCrop.Name;");

            return query.ToString();
        }

        /// <summary>
        /// Binds the parameters the built query text refers to. Each condition here mirrors the one
        /// in BuildLoadPACCropsQuery that added the matching reference. The two domain parameters
        /// are always added.
        /// </summary>
        private static void LoadPACCropsSetParameters(LookupPACCropFilter filter, Data.SqlClient.DataAccessCommand cmd)
        {
            if (filter.LoadingLevel == LoadingLevel.FromList)
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", filter.IdsToLoad));
            }

            if (filter.LoadingLevel == LoadingLevel.ByFilterValue)
            {
                cmd.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", filter.FilterValue));
            }

            if (filter.HarvestYearId != null)
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId.Value));
            }

            if (filter.FarmIds != null)
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
            }

            if (!filter.SelectedKeys.IsNullOrEmpty())
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PACCropIds", filter.SelectedKeys));
            }

            if (filter.SecondaryPACCropOnly != null)
            {
                cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsSecondary", filter.SecondaryPACCropOnly.Value));
            }

            if (filter.InterPlantingCropOnly)
            {
                cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("IsInterPlantingSpecification", filter.InterPlantingCropOnly));
            }

            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
        }

        /// <summary>
        /// Folds the flattened rows into crops. When the row's Id differs from the crop currently
        /// held by ref, it creates and adds a new crop; in every case it then records the row's
        /// botanical species. For example, a crop linked to species 3 and 7 gives two rows: the
        /// first creates the crop and adds 3, the second only adds 7.
        /// </summary>
        private static void LoadPACCropsReadData(LookupPACCropFilter filter, LookupPACCropCollection lookupPACCrops, ref LookupPACCrop lookupPACCrop, Data.SqlClient.DataAccessReaderResult reader)
        {
            var id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
            if (id != lookupPACCrop.Id)
            {
                lookupPACCrop = new LookupPACCrop();
                lookupPACCrop.Id = id;
                lookupPACCrop.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                lookupPACCrop.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                lookupPACCrop.IsVarietyRequired = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVarietyRequired");
                lookupPACCrop.StartingYear = SqlQueryService.GetIntFromDataReader(reader, "StartingYear");
                lookupPACCrop.EndingYear = SqlQueryService.GetNullableIntFromDataReader(reader, "EndingYear");
                lookupPACCrop.BotanicalSpeciesIds = new List<int>();

                var l_PACSpecificationCategoryId = SqlQueryService.GetIntFromDataReader(reader, "PACSpecificationCategoryId");
                // Category ids of zero or below become enum value 0, and positive ids are cast
                // unchanged.
                lookupPACCrop.PACSpecificationCategory = (PACSpecificationCategory)(l_PACSpecificationCategoryId > 0 ? l_PACSpecificationCategoryId : 0);
                lookupPACCrop.DefaultPACSpecificationId = SqlQueryService.GetNullableGuidFromDataReader(reader, "DefaultPACSpecificationId");
                lookupPACCrop.PACSpecificationKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PACSpecificationKindId");
                var agriSurfaceCategory = SqlQueryService.GetIntFromDataReader(reader, "AgriculturalSurfaceCategoryId");
                lookupPACCrop.AgriculturalSurfaceCategory = (AgriculturalSurfaceCategory)(agriSurfaceCategory > 0 ? agriSurfaceCategory : 0);
                // NeedAdditionalData is clamped so that it never goes below 0.
                lookupPACCrop.NeedAdditionalData = (short)Math.Max(SqlQueryService.GetSmallIntFromDataReader(reader, "NeedAdditionalData"), (short)0);
                lookupPACCrop.Aspect = new Aspect() { Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId") };
                lookupPACCrop.PACEcoPlanCategoryId = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "PACEcoPlanCategoryId");

                // The year stays 0 when no harvest year was given. The visibility rule below also
                // requires a harvest year, so this 0 is never compared.
                int l_HarvestYear = 0;
                if (filter.HarvestYearId != null)
                {
                    l_HarvestYear = SqlQueryService.GetIntFromDataReader(reader, "YearId");
                }
                // A crop that was selected and had ended before the harvest year is still
                // returned, since the query keeps SelectedKeys, but it is marked hidden. For
                // example, a selected crop whose ending year is two below the harvest year gets
                // IsVisible 0, while the same crop not selected would not be returned at all.
                if (lookupPACCrop.EndingYear != null
                    && filter.HarvestYearId != null
                    && filter.SelectedKeys != null
                    && filter.SelectedKeys.Contains(lookupPACCrop.Id)
                    && lookupPACCrop.EndingYear.Value < l_HarvestYear)
                {
                    lookupPACCrop.IsVisible = 0;
                }
                else
                {
                    lookupPACCrop.IsVisible = 1;
                }

                lookupPACCrops.Add(lookupPACCrop);
            }

            // Species ids of zero or below are not added, which covers rows where the LEFT JOIN
            // found no species, as long as the reader helper maps NULL to such a value.
            var l_BotanicalSpeciesId = SqlQueryService.GetIntFromDataReader(reader, "BotanicalSpeciesId");
            if (l_BotanicalSpeciesId > 0)
                lookupPACCrop.BotanicalSpeciesIds.Add(l_BotanicalSpeciesId);
        }

        /// <summary>
        /// Checks the filter, then runs the built query inside a DataAccessSession that receives
        /// businessResult, binds the parameters and folds the reader rows into crops.
        /// </summary>
        public LookupPACCropCollection LoadPACCrops(LookupPACCropFilter lookupPACCropFilter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            LoadPACCropsCheckParameters(lookupPACCropFilter);

            LookupPACCropCollection lookupPACCrops = null;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (var cmd = session.CreateSqlCommand(BuildLoadPACCropsQuery(lookupPACCropFilter)))
                {
                    LoadPACCropsSetParameters(lookupPACCropFilter, cmd);

                    using (var reader = cmd.ExecuteReader())
                    {
                        lookupPACCrops = new LookupPACCropCollection();
                        // This placeholder only seeds the comparison by Id in
                        // LoadPACCropsReadData. It is never added to the collection; the reader
                        // replaces it with a new crop whenever a row's Id differs from the one it
                        // holds.
                        var lookupPACCrop = new LookupPACCrop();
                        while (reader.Read())
                        {
                            LoadPACCropsReadData(lookupPACCropFilter, lookupPACCrops, ref lookupPACCrop, reader);
                        }
                    }
                }
            }

            return lookupPACCrops;
        }
    }
}

/*
 * Looks up reference data for the fertilization engine and reads the criteria values of a rule,
 * keeping per-instance caches so repeated lookups skip the database. The int from
 * GetFertiVariableDescriptionId is the key GetCriteriaCodes takes, and the CriteriaCollection it
 * returns is what GetCriteriaValues takes. GetCriteriaValues merges the subqueries from GetQueries
 * into one SELECT and finds the parameters that SELECT uses with a regex. It then has
 * CompleteDictionaryCriteria add derived entries to the shared _dictionaryCriteria, binds only the
 * parameters the SELECT uses from that dictionary, and maps the single result row back per
 * criteria code. GetFertiCropIdDpt stores its results in the _fertiCropId and _dpt fields rather
 * than returning them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>
    /// Class that manages functions for the service execution.
    /// </summary>
    public partial class BellatroFertiEngineService
    {
        #region [ Methods ]

        /// <summary>
        /// Gets the nullable content fertilizer.
        /// </summary>
        /// <param name="connectLocal">The connect local.</param>
        /// <param name="fertiElement">The fertilization element.</param>
        /// <param name="previousFertilizerData">The previous fertilizer data.</param>
        /// <param name="harvestYearId">The harvest year Id.</param>
        /// <returns>The nullable content fertilizer.</returns>
        private static Decimal? GetNullableContentFertilizer(Connect connectLocal, FertiElements fertiElement, PreviousFertilizerData previousFertilizerData, Guid harvestYearId)
        {
            // Stays null only when the query returns no row; a row whose element column is NULL
            // gives 0 because of GetValueOrDefault below, so callers can tell a missing data set
            // from an empty content value.
            Decimal? result = null;

            // The {0} placeholder is replaced by an element column of the fertilizer data set,
            // divided by the Conversion of the unit linked to the supply kind's component data
            // unit, and cast to DECIMAL(18,7); for example a column value of 30 with Conversion 10
            // gives 3.0000000. Domain, fertilizer and harvest year must all match, and the supply
            // join also requires the same domain.
            String sql = @"SELECT CAST(FDS.{0} / U.Conversion AS DECIMAL(18,7)) AS ContentFertilizer
FROM PV.FertilizerDataSet FDS
	INNER JOIN PV.Supply S ON ((FDS.FertilizerSupplyId = S.Id) AND (FDS.DomainId = S.DomainId))
	INNER JOIN PV_System.SupplyKind SK ON (S.SupplyKindId = SK.Id)
	INNER JOIN PV.Unit U ON (SK.ComponentDataUnitId = U.Id)
WHERE FDS.DomainId = @DomainId
	AND FDS.FertilizerSupplyId = @FertilizerId
	AND FDS.HarvestYearId = @HarvestYearId;";

            // SQL parameters cannot stand for column names, so the column is picked from this
            // fixed set of literals and formatted into the text instead of being bound.
            String fertiElementStr = String.Empty;
            if (fertiElement == FertiElements.Nitrogen)
            {
                fertiElementStr = "N";
            }
            else if (fertiElement == FertiElements.Phosphore)
            {
                fertiElementStr = "P2O5";
            }
            else if (fertiElement == FertiElements.Potassium)
            {
                fertiElementStr = "K2O";
            }
            else if (fertiElement == FertiElements.Sulfur)
            {
                fertiElementStr = "SO3";
            }
            else if (fertiElement == FertiElements.Magnesium)
            {
                fertiElementStr = "MGO";
            }
            // Invariant culture keeps the formatting independent of the thread culture; only {0}
            // is a format item, so the @ parameters stay in the text for binding.
            sql = String.Format(CultureInfo.InvariantCulture, sql, fertiElementStr);

            using (var cmd = connectLocal.CreateSqlCommand(sql))
            {
                // Leaves the command with exactly the three parameters added below, whatever
                // CreateSqlCommand may have attached.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", previousFertilizerData.FertilizerId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first row is read; any further matching data sets are ignored.
                    if (reader.Read())
                    {
                        result = SqlQueryService.GetNullableDecimalFromDataReader(reader, "ContentFertilizer").GetValueOrDefault();
                    }
                }
            }

             return result;
        }
        
        /// <summary>
        /// Gets the fertilization CropId linked to the accessible Crop given in argument.
        /// </summary>
        /// <param name="cropId">The cropId.</param>
        /// <param name="cityId">The cityId.</param>
        /// <param name="connect">The connect.</param>
        private void GetFertiCropIdDpt(Guid cropId, Guid cityId, Connect connect)
        {
            // Declared outside the try so the finally block can release it even when a lookup
            // throws.
            Connect connectLocal = null;
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // Both lookups share this connection and write to instance fields; if the
                // department lookup throws, _fertiCropId has already been updated.
                _fertiCropId = GetFertiCropId(cropId, connectLocal);
                _dpt = GetDepartmentCode(cityId, connectLocal);
            }
            finally
            {
                // Runs whether or not the lookups succeed, pairing with GetConnectLocal above and
                // receiving the caller's connect as well.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }
        
        /// <summary>
        /// Gets the fertilization CropId linked to the accessible Crop given in argument.
        /// </summary>
        /// <param name="cropId">The cropId.</param>
        /// <param name="connectLocal">The connectLocal.</param>
        /// <returns>The crop id.</returns>
        private Guid GetFertiCropId(Guid cropId, Connect connectLocal)
        {
            Guid fertiCropId;
            // Cached per instance by crop id; a hit returns without touching the connection.
            if (_fertiCropIdByCropId.TryGetValue(cropId, out fertiCropId))
            {
                return fertiCropId;
            }
            
            // Request to get the fertilization cropId.
            string requestStr = @"SELECT C.FertiCropId AS FertiCropId
FROM PV.Crop C
WHERE C.DomainId = @DomainId
    AND C.CropId = @CropId;";
            // Reads only the FertiCropId column of the crop row in the current domain.
            using (var requestCommand = connectLocal.CreateSqlCommand(requestStr))
            {
                requestCommand.Parameters.Clear();
                requestCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId));
                requestCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                using (var requestSqlDataReader = requestCommand.ExecuteReader())
                {
                    // When no row matches, fertiCropId keeps the default value the failed
                    // TryGetValue assigned.
                    if (requestSqlDataReader.Read())
                    {
                        fertiCropId = SqlQueryService.GetGuidFromDataReader(requestSqlDataReader, "FertiCropId");
                    }
                    // The result is cached even when no row was found, so a crop without a row is
                    // queried once and later calls return the default from the cache; Add cannot
                    // collide because the key was checked absent above.
                    _fertiCropIdByCropId.Add(cropId, fertiCropId);
                }
            }

            return fertiCropId;
        }

        /// <summary>
        /// Gets the department code of the site's city.
        /// </summary>
        /// <param name="connectLocal">The connectLocal.</param>
        /// <param name="cityId">The cityId.</param>
        /// <returns>The department code.</returns>
        private string GetDepartmentCode(Guid cityId, Connect connectLocal)
        {
            string dprtCode;
            // Cached per instance by city id, like the fertilization crop id above.
            if (_dprtCodeByCityId.TryGetValue(cityId, out dprtCode))
            {
                return dprtCode;
            }

            // Request to get the department code.
            string requestStr = @"SELECT RL2.Code AS DptCode
FROM PV.City C
	INNER JOIN PV.RegionLevel2 RL2 ON RL2.LocationId = C.RegionLevel2LocationId
WHERE C.DomainId = @DomainId
	AND RL2.DomainId = @LanlavikDomainId
	AND C.Id = @CityId;";
            using (var requestCommand = connectLocal.CreateSqlCommand(requestStr))
            {
                requestCommand.Parameters.Clear();
                requestCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CityId", cityId));
                requestCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                requestCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                using (var requestSqlDataReader = requestCommand.ExecuteReader())
                {
                    if (requestSqlDataReader.Read())
                    {
                        // The code is read as a string; when no row matches, dprtCode stays null.
                        dprtCode = SqlQueryService.GetStringFromDataReader(requestSqlDataReader, "DptCode");
                    }
                    // A null code is cached like a found one, so an unknown city is not queried
                    // again.
                    _dprtCodeByCityId.Add(cityId, dprtCode);
                }
            }

            return dprtCode;
        }
        
        /// <summary>
        /// Gets the fertilization variable description id based on the fertilization variable code given in argument and the fertilization method id.
        /// </summary>
        /// <param name="code">The rule code.</param>
        /// <param name="methodId">The active fertilization method id.</param>
        /// <param name="connect">The connect</param>
        /// <returns>The fertilization variable description id.</returns>
        private int GetFertiVariableDescriptionId(string code, Guid? methodId, Connect connect)
        {
            // The key pairs the method id, which may be null, with the variable code, so one code
            // resolves separately for each method.
            KeyValuePair<Guid? , string> fertiVariableDescriptionIdKey = new KeyValuePair<Guid? , string>(methodId, code);

            // The cache is created lazily on first use.
            if (_fertiVariableDescriptionIds == null)
            {
                _fertiVariableDescriptionIds = new Dictionary<KeyValuePair<Guid?, string>, int>();
            }

            // Returned as is when nothing is cached and no row matches.
            int fertiVariableDescriptionId = 0;

            // Only a cache miss opens a local connection and runs the query.
            if (!_fertiVariableDescriptionIds.TryGetValue(fertiVariableDescriptionIdKey, out fertiVariableDescriptionId))
            {
                Connect connectLocal = null;
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Request to get the fertiVarDescriptionId.
                    string sql = @"SELECT FVD.Id
FROM PV_System.FertiVariable FV
	INNER JOIN PV_System.FertiVariableDescription FVD ON (FV.Id = FVD.FertiVariableId AND FV.DomainId = FVD.DomainId)
	INNER JOIN PV.FertiVarDescChosen FVDC ON (FVD.Id =FVDC.FertiVariableDescriptionId AND FVD.DomainId = FVDC.DomainId)
WHERE FV.DomainId = @LanlavikDomainId
	AND FVDC.FertiMethodId = @FertiMethodId
	AND FV.Code = @Code
    AND FVD.FertiVariableDescriptionKindId <> @FertiVariableDescriptionKindId";
                    using (var cmd = connectLocal.CreateSqlCommand(sql))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", code, false));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertiMethodId", methodId));
                        // Organic is the kind removed by the <> condition on
                        // FertiVariableDescriptionKindId.
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiVariableDescriptionKindId", (int)FertiVariableDescriptionKindEnum.Organic));
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("LanlavikDomainId"));
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                fertiVariableDescriptionId = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                // Only found ids are cached, so a code with no chosen description
                                // for this method is queried again on every call and keeps
                                // returning 0.
                                _fertiVariableDescriptionIds.Add(fertiVariableDescriptionIdKey, fertiVariableDescriptionId);
                            }
                        }
                    }
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return fertiVariableDescriptionId;
        }

        /// <summary>
        /// Gets the criteria codes.
        /// </summary>
        /// <param name="fertiVariableDescriptionId">The fertiVariableDescriptionId.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>List of criteria code.</returns>
        private CriteriaCollection GetCriteriaCodes(int fertiVariableDescriptionId, Connect connect)
        {
            // A hit returns the same collection instance earlier callers received, so changes a
            // caller makes to it are seen by later callers.
            if (_criteriaCodesByFertiVariableDescriptionId.ContainsKey(fertiVariableDescriptionId))
            {
                return _criteriaCodesByFertiVariableDescriptionId[fertiVariableDescriptionId];
            }

            CriteriaCollection criteriaCodes = new CriteriaCollection();
            Connect connectLocal = null;
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                // Codes are returned in CriteriaOrder, and the collection keeps that order, which
                // is the order ReadCriteriaValues later iterates.
                string sql = @"SELECT FDC.Code
FROM PV_System.FertiVarDesc_FertiDataCriteria FVD_FDC
	INNER JOIN PV_System.FertiDataCriteria FDC ON (FVD_FDC.FertiDataCriteriaId = FDC.Id AND FVD_FDC.DomainId = FDC.DomainId)
WHERE FVD_FDC.FertiVariableDescriptionId = @FertiVariableDescriptionId
	AND FVD_FDC.DomainId = @DomainId
ORDER BY FVD_FDC.CriteriaOrder;";
                using (var cmd = connectLocal.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiVariableDescriptionId", fertiVariableDescriptionId));
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row becomes a Criteria with only CriteriaCode set.
                            criteriaCodes.Add(new Criteria
                            {
                                CriteriaCode = SqlQueryService.GetStringFromDataReader(reader, "Code")
                            });
                        }
                        // Stored even when no row matched, so an empty collection is cached and
                        // returned later without a query; the indexer overwrites instead of
                        // throwing.
                        _criteriaCodesByFertiVariableDescriptionId[fertiVariableDescriptionId] = criteriaCodes;
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return criteriaCodes;
        }

        /// <summary>
        /// Gets all the criteria values of the Rule in a Dictionary of FertiEngineDataValue.
        /// </summary>
        /// <param name="criteriaCodes">The criteria codes.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Dictionnary of criteria codes and criteria values.</returns>
        public Dictionary<String, FertiEngineDataValue> GetCriteriaValues(CriteriaCollection criteriaCodes, Connect connect)
        {
            Connect connectLocal = null;
            // Stays empty when the combined query returns no row.
            Dictionary<String, FertiEngineDataValue> criteriaValues = new Dictionary<String, FertiEngineDataValue>();
            // Distinct parameter names found in the generated SQL, without domain ones; every
            // binding step below checks this list, so only parameters the query uses are added.
            List<String> criteriaParameters = new List<String>();

            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                // ReadCriteriaValues later reads columns named after each criteria code, so the
                // keys returned here must match those codes.
                Dictionary<String, String> queries = GetQueries(criteriaCodes, connectLocal);
                // Each subquery becomes a derived table in a comma-separated FROM, which is a
                // cross join, and contributes an Id and a Code column. For example, keys Crop and
                // SoilKind give SELECT Crop.Id AS CropId, Crop.Code AS CropCode, SoilKind.Id AS
                // SoilKindId, SoilKind.Code AS SoilKindCode FROM (q1) AS Crop,(q2) AS SoilKind; if
                // any subquery returns no row, the cross join has none either.
                String requestStr = String.Format
                (
                    CultureInfo.InvariantCulture,
                    @"SELECT {0} FROM {1}",
                    String.Join(",", queries.Select(item => String.Format(CultureInfo.InvariantCulture, "{0}.Id AS {0}Id, {0}.Code AS {0}Code", item.Key))),
                    String.Join(",", queries.Select(item => String.Format(CultureInfo.InvariantCulture, "({0}) AS {1}", item.Value, item.Key)))
                );

                using (var cmd = connectLocal.CreateSqlCommand(requestStr))
                {
                    // Both domain parameters are bound unconditionally, which is why the scan
                    // below skips names containing DomainId.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    // With IgnorePatternWhitespace the spaces in the pattern are ignored, so it
                    // matches @, one or more word characters and one whitespace character;
                    // '@SowingDate_Da ' matches and trims to '@SowingDate_Da', while a name
                    // followed directly by a comma, parenthesis or the end of the text is not
                    // found.
                    String regex_pattern = "@ \\w+ \\s";
                    RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace;
                    // If matching runs longer than 100 ms, enumerating the matches throws
                    // RegexMatchTimeoutException.
                    foreach (Match match in Regex.Matches(requestStr, regex_pattern, options, TimeSpan.FromMilliseconds(100)))
                    {
                        // Any name containing DomainId is skipped, not only the two bound above,
                        // and a name already collected is not added twice.
                        if (!match.Value.Contains("DomainId")
                            && !criteriaParameters.Contains(match.Value.Trim()))
                        {
                            criteriaParameters.Add(match.Value.Trim());
                        }
                    }

                    // Must run before the binding below, because it adds derived entries to
                    // _dictionaryCriteria that several parameters read.
                    CompleteDictionaryCriteria(criteriaParameters);

                    // The table parameter holds the fertilizer ids of the previous fertilizer data
                    // when that entry exists and has items; otherwise it holds a single
                    // Guid.Empty, so the list passed always has at least one element.
                    if (criteriaParameters.Contains("@FertilizerIds_Lg"))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds_Lg",
                            _dictionaryCriteria.ContainsKey("PreviousFertilizerDatas") && _dictionaryCriteria["PreviousFertilizerDatas"].Value != null
                            && (_dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection).Any()
                                ? new List<Guid>((_dictionaryCriteria["PreviousFertilizerDatas"].Value as PreviousFertilizerDataCollection).Select(item => item.FertilizerId))
                                : new List<Guid> { Guid.Empty}));
                    }

                    // Binds 0 when TotalCaCO3Content is absent or its value is null; otherwise
                    // binds the value cast to Decimal?, which becomes null if the stored value is
                    // not a decimal.
                    if (criteriaParameters.Contains("@TotalCaCO3Content_De"))
                    {
                        cmd.Parameters.Add(_dictionaryCriteria.ContainsKey("TotalCaCO3Content") && _dictionaryCriteria["TotalCaCO3Content"].Value == null
                            ? SqlQueryService.CreateNullableDecimalParameter("@TotalCaCO3Content_De", new Decimal())
                            : SqlQueryService.CreateNullableDecimalParameter("@TotalCaCO3Content_De", _dictionaryCriteria.ContainsKey("TotalCaCO3Content") ? _dictionaryCriteria["TotalCaCO3Content"].Value as Decimal? : new Decimal()));
                    }

                    // Each call pairs a parameter name with a _dictionaryCriteria key and receives
                    // criteriaParameters; AccumulatedPrecipitation, DefaultClayContent and the two
                    // CN ratio keys may have just been added by CompleteDictionaryCriteria.
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@PluvioYear_De", "PluvioYear");                   
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@AccumulatedPrecipitation_De", "AccumulatedPrecipitation");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@CEC_De", "CEC");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@DefaultClayContent_De", "DefaultClayContent");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@FieldOctoberFebruaryPluvio_De", "FieldOctoberFebruaryPluvio");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@LammasShootStop_De", "LammasShootStop");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@LivestockUnitDays_De", "LivestockUnitDays");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@MaxSoilRootingDepth_De", "MaxSoilRootingDepth");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@NBalanceStartDensity_De", "NBalanceStartDensity");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@ObjectiveYield_De", "ObjectiveYield");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@MeadowAge_De", "MeadowAge");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@PenultimatePastureAge_De", "PenultimatePastureAge");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@PreviousPastureAge_De", "PreviousPastureAge");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@SoilDepth_De", "SoilDepth");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@TheoricYield_De", "TheoricYield");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@UndersownCropCNRatio_De", "UndersownCropCNRatio");
                    AddNullableDecimalCriteriaParameter(cmd, criteriaParameters, "@PreviousUndersownCropCNRatio_De", "PreviousUndersownCropCNRatio");

                    // The three harvest-year parameters share the HarvestYear key and differ only
                    // in the last argument.
                    AddNullableIntCriteriaParameter(cmd, criteriaParameters, "@UsefulTank_De", "UsefulTank", 0);
                    AddNullableIntCriteriaParameter(cmd, criteriaParameters, "@HarvestYear_In", "HarvestYear", 0);
                    AddNullableIntCriteriaParameter(cmd, criteriaParameters, "@PenultimateHarvestYear_In", "HarvestYear", 2);
                    AddNullableIntCriteriaParameter(cmd, criteriaParameters, "@PreviousHarvestYear_In", "HarvestYear", 1);

                    // Parameter names and keys do not always match:
                    // @PenultimateCropDestructionDate_Da is paired with the
                    // PenultimateDestructionDate key.
                    AddNullableDateCriteriaParameter(cmd, criteriaParameters, "@ActionStartingDate_Da", "ActionStartingDate");
                    AddNullableDateCriteriaParameter(cmd, criteriaParameters, "@HaulmStrippingDate_Da", "HaulmStrippingDate");
                    AddNullableDateCriteriaParameter(cmd, criteriaParameters, "@PenultimateCropDestructionDate_Da", "PenultimateDestructionDate");
                    AddNullableDateCriteriaParameter(cmd, criteriaParameters, "@PreviousDestructionDate_Da", "PreviousDestructionDate");
                    AddNullableDateCriteriaParameter(cmd, criteriaParameters, "@SowingDate_Da", "SowingDate");
                    AddNullableDateCriteriaParameter(cmd, criteriaParameters, "@UndersownCropDestructionDate_Da", "UndersownCropDestructionDate");
                    AddNullableDateCriteriaParameter(cmd, criteriaParameters, "@PrevUndersownCropDestructDate_Da", "PrevUndersownCropDestructDate");
                    AddNullableDateCriteriaParameter(cmd, criteriaParameters, "@PreviousIntakeDate_Da", "PreviousIntakeDate");
                    AddNullableDateCriteriaParameter(cmd, criteriaParameters, "@HarvestingDate_Da", "HarvestingDate");

                    // HarvestYear is also used by the int parameters above, here through the Guid
                    // helper.
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@ActionId_Gu", "ActionId");
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@CityDataValue_Gu", "CityDataValue");
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@CropDataValue_Gu", "CropDataValue");
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@FertilizerId_Gu", "FertilizerId");
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@HarvestYear_Gu", "HarvestYear");
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@PreviousOrganicSupply_Gu", "PreviousOrganicSupply");
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@UndersownCrop_Gu", "UndersownCrop");
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@PreviousCrop_Gu", "PreviousCrop");
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@PenultimateCrop_Gu", "PenultimateCrop");
                    AddNullableGuidCriteriaParameter(cmd, criteriaParameters, "@Variety_Gu", "Variety");

                    // PreviousCrop, UndersownCrop and Variety each feed both a string parameter
                    // and a Guid parameter.
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@Crop_St", "Crop");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@GrowthStage_St", "GrowthStage");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@PreviousCrop_St", "PreviousCrop");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@SoilKind_St", "SoilKind");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@UndersownCrop_St", "UndersownCrop");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@Variety_St", "Variety");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@PreviousUndersownCrop_St", "PreviousUndersownCrop");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@DefautGBRETCrop_St", "DefautGBRETCrop");

                    AddStringCriteriaParameter(cmd, criteriaParameters, "@CornFemaleOccupancyCoeffLabel_St", "CornFemaleOccupancyCoeffLabel");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@NumberOfTillers_St", "NumberOfTillers");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@UndersownCropGrowthLevel_St", "UndersownCropGrowthLevel");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@WinterPluviometry_St", "WinterPluviometry");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@MeadowKind_St", "MeadowKind");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@MeadowFarmingMode_St", "MeadowFarmingMode");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@PulseCropRate_St", "PulseCropRate");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@LammasShoot_St", "LammasShoot");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@LorraineSoilCharacteristics_St", "LorraineSoilCharacteristics");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@MassifCentralSoilCharacteristics_St", "MassifCentralSoilCharacteristics");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@PrevMeadowFarmingMode_St", "PrevMeadowFarmingMode");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@PenultMeadowFarmingMode_St", "PenultMeadowFarmingMode");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@PreviousMeadowKind_St", "PreviousMeadowKind");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@PenultimateMeadowKind_St", "PenultimateMeadowKind");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@ResiduesBurrying10YearsFreq_St", "ResiduesBurrying10YearsFreq");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@UndersownCrop10YearsFreq_St", "UndersownCrop10YearsFreq");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@MeadowOrganicIntakeFreq_St", "MeadowOrganicIntakeFreq");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@BRETOrganicIntakeFreq_St", "BRETOrganicIntakeFreq");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@NumberOfYearsOfOrgaIntakes_St", "NumberOfYearsOfOrgaIntakes");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@MeadowFarmingModeAppCoeffUse_St", "MeadowFarmingModeAppCoeffUse");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@MeadowFarmingModeAppCoeffUse1_St", "MeadowFarmingModeAppCoeffUse1");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@MeadowFarmingModeAppCoeffUse2_St", "MeadowFarmingModeAppCoeffUse2");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@MeadowFarmingModeAppCoeffUse3_St", "MeadowFarmingModeAppCoeffUse3");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@EastSoilCharacteristics_St", "EastSoilCharacteristics");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@CenterBourgogneSoilCharacteristics_St", "CenterBourgogneSoilCharacteristics");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@LinNBalanceStartDevelopment_St", "LinNBalanceStartDevelopment");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@PreviousUndersownCropGrowthLevel_St", "PreviousUndersownCropGrowthLevel");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@STDOrganicIntakeFreq_St", "STDOrganicIntakeFreq");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@GBRETUndersownCropPulseCropRate_St", "GBRETUndersownCropPulseCropRate");
                    AddStringCriteriaParameter(cmd, criteriaParameters, "@GBRETSecondaryCropPulseCropRate_St", "GBRETSecondaryCropPulseCropRate");
                    
                    // Only the first row is mapped; with no row, the empty dictionary created
                    // above is returned.
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            criteriaValues = ReadCriteriaValues(reader, criteriaCodes);
                        }
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return criteriaValues;
        }
        #endregion[ Methods ]

        #region [ Specific Procedures ]
        /// <summary>
        /// Adds derived criteria the generated SQL needs, each only when its parameter appears in
        /// the query.
        /// </summary>
        void CompleteDictionaryCriteria(List<String> criteriaParameters)
        {
            // Prefers the October–April field value, then the October–February one; if neither has
            // a value, GetSpecificCriteriaValue looks up the AccumulatedPrecipitation variable
            // instead.
            if (criteriaParameters.Contains("@AccumulatedPrecipitation_De"))
            {
                decimal? pluvioValue = null;
                if (_dictionaryCriteria.ContainsKey("FieldOctoberAprilPluvio") && _dictionaryCriteria["FieldOctoberAprilPluvio"].Value != null)
                {
                    // The as cast gives null when the stored value is not a decimal, which also
                    // sends the lookup to GetVariableValue.
                    pluvioValue = _dictionaryCriteria["FieldOctoberAprilPluvio"].Value as decimal?;
                }
                else if (_dictionaryCriteria.ContainsKey("FieldOctoberFebruaryPluvio") && _dictionaryCriteria["FieldOctoberFebruaryPluvio"].Value != null)
                {
                    pluvioValue = _dictionaryCriteria["FieldOctoberFebruaryPluvio"].Value as decimal?;
                }

                // There is no ContainsKey check here, so an AccumulatedPrecipitation entry that
                // already exists makes Dictionary.Add throw ArgumentException.
                _dictionaryCriteria.Add("AccumulatedPrecipitation", GetSpecificCriteriaValue<decimal>("AccumulatedPrecipitation", pluvioValue, null));
            }

            // These three are looked up by their own code, with no supplied value and no criteria.
            AddDecimalSpecificCriteriaValue(criteriaParameters, "@DefaultClayContent_De", "DefaultClayContent");
            AddDecimalSpecificCriteriaValue(criteriaParameters, "@MaxSoilRootingDepth_De", "MaxSoilRootingDepth");
            AddDecimalSpecificCriteriaValue(criteriaParameters, "@UndersownCropCNRatio_De", "UndersownCropCNRatio");

            // Reuses the UndersownCropCNRatio variable, passing a single criterion for
            // PreviousUndersownCrop with its own local code, and stores the result under a
            // separate key.
            if (criteriaParameters.Contains("@PreviousUndersownCropCNRatio_De") && !_dictionaryCriteria.ContainsKey("PreviousUndersownCropCNRatio"))
            {
                _dictionaryCriteria.Add("PreviousUndersownCropCNRatio", GetSpecificCriteriaValue<decimal>("UndersownCropCNRatio", null,
                    new CriteriaCollection { new Criteria { CriteriaCode = "PreviousUndersownCrop", CriteriaLocalCode = "CultureInt_Prec" } }));
            }
        }

        /// <summary>
        /// Builds one entry per criteria code from the current row: Id is read from the column
        /// named code plus Id as a nullable Guid, and Value is the raw object from the column named
        /// code plus Code, which is DBNull.Value for SQL NULL. A code with no matching column makes
        /// the reader indexer throw IndexOutOfRangeException.
        /// </summary>
        static Dictionary<String, FertiEngineDataValue> ReadCriteriaValues(SqlDataReader dataReader, CriteriaCollection criteriaCodes)
        {
            Dictionary<String, FertiEngineDataValue> fertilizationCriterias = new Dictionary<String, FertiEngineDataValue>();
            foreach (Criteria criteria in criteriaCodes)
            {
                var value = new FertiEngineDataValue
                {
                    Id = SqlQueryService.GetNullableGuidFromDataReader(dataReader, criteria.CriteriaCode + "Id"),
                    Value = dataReader[criteria.CriteriaCode + "Code"]
                };
                // A criteria code repeated in the collection makes Add throw.
                fertilizationCriterias.Add(criteria.CriteriaCode, value);
            }

            return fertilizationCriterias;
        }

        /// <summary>
        /// Only adds the entry when the SQL uses the parameter and the key is not already set, so
        /// values supplied beforehand are kept.
        /// </summary>
        void AddDecimalSpecificCriteriaValue(List<String> criteriaParameters, string parameterName, string keyName)
        {
            if (criteriaParameters.Contains(parameterName) && !_dictionaryCriteria.ContainsKey(keyName))
            {
                _dictionaryCriteria.Add(keyName, GetSpecificCriteriaValue<decimal>(keyName, null, null));
            }
        }

        /// <summary>
        /// Builds an entry with no Id. A supplied value is stored as given, without conversion to
        /// T; otherwise the value from GetVariableValue is converted to T with invariant culture,
        /// so for decimal the string "12.5" becomes 12.5m. When both are null, Value is left
        /// unassigned.
        /// </summary>
        FertiEngineDataValue GetSpecificCriteriaValue<T>(String fertiCriteriaCode, object value, CriteriaCollection criteriaCodes)
        {
            FertiEngineDataValue entry = new FertiEngineDataValue();
            entry.Id = null;

            if (value != null)
            {
                entry.Value = value;
            }
            else
            {
                value = GetVariableValue(fertiCriteriaCode, criteriaCodes);
                if (value != null)
                {
                    // Convert.ChangeType throws when the value cannot be converted to T, such as
                    // text that is not a number.
                    entry.Value = Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
            }
            return entry;
        }
        #endregion [ Specific Procedures ]
    }
}

/*
 * Loads lookup lists of crop varieties and of field operations from SQL Server. LoadVarieties
 * validates its filter and builds one SELECT per requested data kind through
 * GetLoadVarietiesQuery, joining them with UNION ALL. It then binds exactly the parameters those
 * SELECTs reference and maps each row, with the filter's info level choosing both the extra
 * columns and the fields read. The static LoadOperations works inside a DataAccessSession: it
 * first loads a surface-unit conversion, volume-unit conversions and the spray volume unit, then
 * reads the operations and optionally filters them by functional rights. It then loads equipments,
 * thirds and supply kinds into per-operation dictionaries, attaches them, and completes the
 * session only when the shared result reports success.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using LoadingLevel = Lanlavik.PV.Common.LoadingLevel;
using BotanicalSpecies = Lanlavik.PV.Common.List.Crop.BotanicalSpecies;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Service de gestion des listes : Contrats/fiches, espèces botaniques, variétés, familles, genres
    /// </summary>
    public partial class LoadListService : ServiceBase, ILoadListService
    {
        #region Varieties

        /// <summary>
        /// Charge les variétés correspondant au filtre
        /// </summary>
        /// <param name="lookupVarietyFilter">Filtre de sélection des variétés à charger</param>
        /// <param name="businessResult">Résultat de la méthode et Messages</param>
        /// <returns>Liste des variétés correspondantes, null en cas d'erreur SQL</returns>
        public LookupVarietyCollection LoadVarieties(LookupVarietyFilter lookupVarietyFilter,
            out BusinessResult businessResult)
        {
            // Stays null until the reader is opened, so the null return on a SqlException can be
            // told apart from an empty collection, which means no row matched.
            LookupVarietyCollection lookupVarietyFilterList = null;
            businessResult = new BusinessResult();

            #region Check parameters
            // The filter itself, its loading level and its data kinds are required for every
            // level; the other checks below depend on the level and on the plot flags.
            ParameterHelper.CheckNullParameter(lookupVarietyFilter, "lookupVarietyFilter");
            ParameterHelper.CheckNullParameter(lookupVarietyFilter.LoadingLevel, "LoadingLevel");
            ParameterHelper.CheckNullParameter(lookupVarietyFilter.DataKinds, "DataKinds");
            // At level All the species id is required, but a zero species id still means no
            // species restriction, because both the clause and its parameter are skipped when it
            // is zero.
            if (lookupVarietyFilter.LoadingLevel == LoadingLevel.All)
            {
                ParameterHelper.CheckNullParameter(lookupVarietyFilter.BotanicalSpeciesId, "BotanicalSpeciesId");
            }
            // FilteredByIds needs the id list because the query then reads it as the @Ids table
            // parameter.
            if (lookupVarietyFilter.LoadingLevel == LoadingLevel.FilteredByIds)
            {
                ParameterHelper.CheckNullParameter(lookupVarietyFilter.IdsToLoad, "VarietiesIds");
            }
            // FilteredByLibelle needs a filter value because the query then compares the harvest
            // name with @FilterValue through LIKE.
            if (lookupVarietyFilter.LoadingLevel == LoadingLevel.FilteredByLibelle)
            {
                ParameterHelper.CheckNullParameter(lookupVarietyFilter.FilterValue, "FilterValue");
            }

            // Either plot flag makes the query read @HarvestId and, depending on FarmIds.Count,
            // @FarmIds, so both values must be present before they are dereferenced.
            if (lookupVarietyFilter.IsUsedInPlotOnly || lookupVarietyFilter.IsUsedInFertiPlotOnly)
            {
                ParameterHelper.CheckNullParameter(lookupVarietyFilter.FarmIds, "FarmIds");
                ParameterHelper.CheckNullParameter(lookupVarietyFilter.HarvestYearId, "HarvestYearId");
            }
            #endregion

            // DataKinds is a bit set: the Database bit adds a SELECT over the caller's domain, and
            // the ReferentialDatabase bit adds one over the shared domain. With both bits set, two
            // SELECTs are run and their rows are concatenated.
            var queries = new List<string>();
            if ((lookupVarietyFilter.DataKinds & DataKinds.Database) != 0)
            {
                queries.Add(GetLoadVarietiesQuery(lookupVarietyFilter, false));
            }

            if ((lookupVarietyFilter.DataKinds & DataKinds.ReferentialDatabase) != 0)
            {
                queries.Add(GetLoadVarietiesQuery(lookupVarietyFilter, true));
            }

            // UNION ALL keeps duplicate rows and needs the same column list in both SELECTs, which
            // is why GetLoadVarietiesQuery emits a NULL NationalVarietyCode in the referential
            // SELECT.
            var query = String.Join("\nUNION ALL\n\n", queries);

            using (var connect = new Connect())
            {
                // The connection is opened before the try, so only SqlExceptions raised while
                // building or running the command reach the handler below.
                connect.Open();
                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        // The shared domain id is read once and used both as the @LanlavikDomainId
                        // parameter and to set IsReferential on each row.
                        int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();

                        // @DomainId is used by the non-referential SELECT and by the plot
                        // subqueries, and @LanlavikDomainId by both SELECTs. Both are added even
                        // when only one SELECT was built.
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", lanlavikDomainId));
                        // Each conditional parameter below mirrors a condition in
                        // GetLoadVarietiesQuery. If a clause is emitted without its parameter, the
                        // SQL fails with an undeclared variable, so the two sets of conditions
                        // must change together.
                        if (lookupVarietyFilter.LoadingLevel == LoadingLevel.FilteredByLibelle)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue",
                                lookupVarietyFilter.FilterValue));
                        }
                        // The species parameter is bound outside FilteredByIds and only when the
                        // id is non-zero, which is the same test that adds the species clause.
                        if (lookupVarietyFilter.LoadingLevel != LoadingLevel.FilteredByIds)
                        {
                            if (lookupVarietyFilter.BotanicalSpeciesId != 0)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter(
                                    "@BotanicalSpeciesId", lookupVarietyFilter.BotanicalSpeciesId));
                            }
                        }
                        // The id list is sent as a table parameter, and the query keeps varieties
                        // whose VarietyId is in it.
                        if (lookupVarietyFilter.LoadingLevel == LoadingLevel.FilteredByIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupVarietyFilter.IdsToLoad));
                        }
                        // @FarmIds is bound only for a non-empty list because an empty list
                        // switches the query to FarmId IS NULL. @HarvestId is needed in both
                        // cases.
                        if (lookupVarietyFilter.IsUsedInPlotOnly || lookupVarietyFilter.IsUsedInFertiPlotOnly)
                        {
                            if (lookupVarietyFilter.FarmIds.Count > 0)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds",
                                    lookupVarietyFilter.FarmIds));
                            }
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", lookupVarietyFilter.HarvestYearId));
                        }
                        // A non-null species list is bound even when empty; an empty table makes
                        // the IN subquery match nothing, so no variety is returned.
                        if (lookupVarietyFilter.BotanicalSpeciesIds != null)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@BotanicalSpeciesIds",
                                lookupVarietyFilter.BotanicalSpeciesIds));
                        }

                        // Every call builds a new collection, and rows are added in the order the
                        // server returns them, since the query has no ORDER BY.
                        using (var reader = cmd.ExecuteReader())
                        {
                            lookupVarietyFilterList = new LookupVarietyCollection();
                            while (reader.Read())
                            {
                                LookupVariety lookupVariety = new LookupVariety();
                                lookupVariety.Id = SqlQueryService.GetGuidFromDataReader(reader, "VarietyId");
                                lookupVariety.DefaultPACSpecificationId = SqlQueryService.GetNullableGuidFromDataReader(reader, "DefaultPACSpecificationId");
                                lookupVariety.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                lookupVariety.SiexCode = SqlQueryService.GetStringFromDataReader(reader, "SiexCode");
                                lookupVariety.NationalVarietyId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalVarietyId");
                                lookupVariety.NationalVarietyCode = SqlQueryService.GetStringFromDataReader(reader, "NationalVarietyCode");
                                // When the Minimum bit is set, only the six base columns exist in
                                // the result set, so only they are read. Reading any field below
                                // would then fail on a missing column, which is why this test must
                                // match the one in GetLoadVarietiesQuery.
                                if ((lookupVarietyFilter.VarietyInfoLevel & VarietyInfoLevel.Minimum) != VarietyInfoLevel.Minimum)
                                {
                                    lookupVariety.BotanicalSpecies = new BotanicalSpecies();
                                    lookupVariety.BotanicalSpecies.Id = SqlQueryService.GetIntFromDataReader(reader, "BotanicalSpeciesId");
                                    lookupVariety.BotanicalSpecies.Name = SqlQueryService.GetStringFromDataReader(reader, "BotanicalSpeciesName");
                                    lookupVariety.BotanicalSpecies.UnitId = SqlQueryService.GetGuidFromDataReader(reader, "UnitId");
                                    lookupVariety.BotanicalSpecies.ImageId = SqlQueryService.GetGuidFromDataReader(reader, "ImageId");
                                    lookupVariety.BotanicalSpecies.SupplyKindId = SqlQueryService.GetIntFromDataReader(reader, "SupplyKindId");

                                    lookupVariety.Name = SqlQueryService.GetStringFromDataReader(reader, "VarietyName");
                                    lookupVariety.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                                    // A row is flagged referential when its DomainId equals the
                                    // shared domain id read above. For example, if both are 1 the
                                    // flag is 1; a row from the caller's own domain 7 gets 0.
                                    lookupVariety.IsReferential = (short)(SqlQueryService.GetIntFromDataReader(reader, "DomainId") == lanlavikDomainId ? 1 : 0);
                                    lookupVariety.Aspect = new Aspect();
                                    lookupVariety.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                                }
                                lookupVarietyFilterList.Add(lookupVariety);
                            }
                        }
                    }
                }
                #region Exception handler
                catch (SqlException caught)
                {
                    // The handler records the failure in businessResult, and null is returned in
                    // place of a partial list.
                    new SqlDataExceptionHandlerVariety().Analyze(caught, businessResult);
                    return null;
                }
                #endregion
            }

            return lookupVarietyFilterList;
        }

        private static string GetLoadVarietiesQuery(LookupVarietyFilter filter, bool isReferentialQuery)
        {
            var query =
             @"SELECT
    PV.Variety.VarietyId,
    PV.Variety.Code,
    PV.Variety.DefaultPACSpecificationId,
    PV.Variety.NationalVarietyId AS NationalVarietyId,
    PV.Variety.SiexCode,
";
            // The referential SELECT has no self-join, so a NULL placeholder keeps its column
            // count and order equal to the other SELECT for the UNION ALL.
            if (isReferentialQuery)
            {
                query += @"    NULL AS NationalVarietyCode
";
            }
            else
            {
                query += @"    ReferentialVariety.Code AS NationalVarietyCode
";
            }

            // The extra block starts with a comma because the NationalVarietyCode line above has
            // none; the base and extra columns must stay in the same order in both SELECTs.
            if ((filter.VarietyInfoLevel & VarietyInfoLevel.Minimum) != VarietyInfoLevel.Minimum)
            {
                query +=
 @"    ,
    PV.Variety.IsVisible,
    PV.Harvest.Name AS VarietyName,
    PV.Harvest.BotanicalSpeciesId,
    PV_System.BotanicalSpecies.Name as BotanicalSpeciesName,
    PV_System.BotanicalSpecies.UnitId,
    PV.BotanicalSpecies_Image.ImageId,
    PV_System.BotanicalSpecies.SupplyKindId,
    PV.Variety.DomainId,
    PV.Variety.AspectId
";
            }

            query +=
@"FROM PV.Variety
";

            // The LEFT join keeps varieties that have no national variety; for those rows
            // NationalVarietyCode comes back NULL.
            if (!isReferentialQuery)
            {
                query +=
@"    LEFT OUTER JOIN PV.Variety AS ReferentialVariety ON (PV.Variety.NationalVarietyId = ReferentialVariety.VarietyId)
";
            }

            // These INNER joins drop any variety lacking a Harvest row with the same id and
            // domain, a species, or an image row for that species in the species' domain. The
            // WHERE limits species to the shared domain.
            query +=
@"    INNER JOIN PV.Harvest ON (PV.Variety.VarietyId = PV.Harvest.Id AND PV.Variety.DomainId = PV.Harvest.DomainId)
    INNER JOIN PV_System.BotanicalSpecies ON PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
    INNER JOIN PV.BotanicalSpecies_Image ON (PV.BotanicalSpecies_Image.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
                                                AND PV.BotanicalSpecies_Image.DomainId = PV_System.BotanicalSpecies.DomainId)
WHERE PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId
";
            // Visibility filters only the All and FilteredByLibelle levels. When it applies, a
            // false IsVisible returns hidden varieties only, not both kinds. Other levels return
            // visible and hidden rows alike.
            if ((filter.LoadingLevel == Lanlavik.PV.Common.LoadingLevel.All || filter.LoadingLevel == Lanlavik.PV.Common.LoadingLevel.FilteredByLibelle))
            {
                if (filter.IsVisible)
                {
                    query +=
@"    AND PV.Variety.IsVisible = 1
";
                }
                else
                {
                    query +=
@"    AND PV.Variety.IsVisible = 0
";
                }
            }

            // This is the clause that separates the two SELECTs: the referential SELECT reads the
            // shared domain, and the other reads the caller's domain.
            if (isReferentialQuery)
            {
                query +=
@"    AND PV.Variety.DomainId = @LanlavikDomainId
";
            }
            else
            {
                query +=
@"    AND PV.Variety.DomainId = @DomainId
";
            }

            // The ids come from the @Ids table parameter bound by LoadVarieties.
            if (filter.LoadingLevel == Lanlavik.PV.Common.LoadingLevel.FilteredByIds)
            {
                query +=
@"    AND PV.Variety.VarietyId IN (SELECT id FROM @Ids)
";
            }

            // The collation text from GetCollate is appended directly after the LIKE comparison,
            // so it must follow this line and precede any later AND.
            if (filter.LoadingLevel == Lanlavik.PV.Common.LoadingLevel.FilteredByLibelle)
            {
                query +=
@"    AND PV.Harvest.Name LIKE @FilterValue
";
                query += SqlQueryService.GetCollate();
            }

            // The plot filter applies only to the caller's domain; referential varieties are not
            // restricted by plot usage. The EXISTS parenthesis is closed by the farm line below,
            // so both branches must keep the closing parenthesis.
            if (!isReferentialQuery && filter.IsUsedInPlotOnly)
            {
                query +=
@"    AND EXISTS (
        SELECT 1
        FROM PV.Plot
        WHERE PV.Plot.DomainId = @DomainId
            AND PV.Plot.VarietyId = PV.Variety.VarietyId
            AND PV.Plot.HarvestYearId = @HarvestId
";
                // An empty FarmIds list does not mean all farms: it keeps only varieties used in
                // plots whose FarmId is NULL.
                if (filter.FarmIds.Count > 0)
                {
                    query +=
@"            AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds))
";
                }
                else
                {
                    query +=
@"            AND PV.Plot.FarmId IS NULL)
";
                }
            }

            // Same as the plot filter, applied to FertiPlot. If both flags are set, a variety must
            // be used in both a plot and a ferti-plot for the harvest year.
            if (!isReferentialQuery && filter.IsUsedInFertiPlotOnly)
            {
                query +=
@"    AND EXISTS (
        SELECT 1
        FROM PV.FertiPlot
        WHERE PV.FertiPlot.DomainId = @DomainId
            AND PV.FertiPlot.VarietyId = PV.Variety.VarietyId
            AND PV.FertiPlot.HarvestYearId = @HarvestId
";
                if (filter.FarmIds.Count > 0)
                {
                    query +=
@"            AND PV.FertiPlot.FarmId IN (SELECT Id FROM @FarmIds))
";
                }
                else
                {
                    query +=
@"            AND PV.FertiPlot.FarmId IS NULL)
";
                }
            }

            // A zero species id means no species filter. LoadVarieties binds @BotanicalSpeciesId
            // only outside FilteredByIds, so the species filter is added only outside that level.
            if (filter.BotanicalSpeciesId != 0 && filter.LoadingLevel != Lanlavik.PV.Common.LoadingLevel.FilteredByIds)
            {
                query +=
@"    AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
";
            }

            // This is combined with AND with the single species clause, so a non-zero
            // BotanicalSpeciesId and a list both apply when both are given.
            if (filter.BotanicalSpeciesIds != null)
            {
                query +=
@"    AND PV.Harvest.BotanicalSpeciesId IN (SELECT Id FROM @BotanicalSpeciesIds)
";
            }

            // The text has no trailing UNION or ORDER BY, so LoadVarieties can join several of
            // these strings directly.
            return query;
        }

        #endregion

        #region Operations

        /// <summary>
        /// Charge les opérations correspondant au filtre
        /// </summary>
        /// <param name="lookupOperationFilter">Filtre des opérations</param>
        /// <param name="businessResult">Résultat de la méthode : Messages etc...</param>
        /// <returns>Les opérations chargées</returns>  
        public LookupOperationCollection LoadOperations(LookupOperationFilter lookupOperationFilter,
            out BusinessResult businessResult)
        {
            // Delegates to the static overload with a null connection.
            return LoadOperations(lookupOperationFilter, null, out businessResult);
        }

        /// <summary>
        /// Charge les opérations correspondant au filtre
        /// </summary>
        /// <param name="lookupOperationFilter">Filtre des opérations</param>
        /// <param name="connect">Connexion</param>  
        /// <param name="businessResult">Résultat de la méthode : Messages etc...</param>
        /// <returns>Les opérations chargées</returns>  
        public static LookupOperationCollection LoadOperations(LookupOperationFilter lookupOperationFilter,
            ConnectBase connect, out BusinessResult businessResult)
        {
            #region Check Parameters
            // The filter, loading level and data kinds are required for every level; the filter
            // value and id list are required only for their matching levels.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(lookupOperationFilter, "lookupOperationFilter");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(lookupOperationFilter.LoadingLevel, "loadingLevel");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(lookupOperationFilter.DataKinds, "dataKinds");

            if (lookupOperationFilter.LoadingLevel == Lanlavik.PV.Common.LoadingLevel.FilteredByLibelle)
            {
                Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(lookupOperationFilter.FilterValue, "FilterValue");
            }

            if (lookupOperationFilter.LoadingLevel == Lanlavik.PV.Common.LoadingLevel.FilteredByIds)
            {
                Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(lookupOperationFilter.IdsToLoad, "operationIds");
            }
            #endregion

            // Stays null when a preliminary load reports violations, so callers receive null
            // rather than an empty collection in that case.
            LookupOperationCollection operations = null;
            businessResult = new BusinessResult();
            // The session carries the operation exception handler and writes into the same
            // businessResult, so errors from every step below collect in one place.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerOperation>(connect, businessResult))
            {
                BusinessResult innerBusinessResult;
                // This defaults to one, so drench volumes are left unscaled when no
                // operation-referenced surface unit is found.
                decimal operationReferencedSurfaceUnitConversion = decimal.One;
                
                var operationReferencedSurfaceUnit
                    = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.OperationReferenced,
                    session.Connection, out innerBusinessResult);

                if (operationReferencedSurfaceUnit != null)
                {
                    operationReferencedSurfaceUnitConversion = operationReferencedSurfaceUnit.Conversion;
                }
                // The unit service reports into its own result, which is merged so its violations
                // stop the load just below.
                businessResult.Merge(innerBusinessResult);

                if (businessResult.HasViolations())
                {
                    return operations;
                }

                Dictionary<Guid, decimal> unitConversions = null;
                // These are the volume-unit conversions, used with the spray volume unit to
                // convert each operation's DrenchVolume.
                unitConversions =
                    CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.VolumeUnit, session.Connection as Connect, businessResult);
                //Paramétrage : Cadre Volume de pulvérisation
                UnitSettings unitSettings = UnitSettingsDalService.Load(session.Connection as Connect, businessResult);
                // This is the unit taken from the unit settings as the target for drench volumes.
                Guid sprayVolumeUnitId = unitSettings.SprayVolumeUnitId;

                // This check covers failures from the conversions and settings loads, which both
                // wrote into businessResult.
                if (businessResult.HasViolations())
                {
                    return operations;
                }

                // The command's parameters come from AddLoadOperationCommandParameters, whose
                // result is merged so any parameter problem is reported.
                string query = GetLoadOperationQuery(lookupOperationFilter);
                // Maps each operation id to its DomainId so the equipment, third and supply-kind
                // loads can address the right domain per operation.
                Dictionary<Guid, int> domainIdsPerOperations = new Dictionary<Guid, int>();
                using (var cmd = session.CreateSqlCommand(query))
                {

                    businessResult.Merge(AddLoadOperationCommandParameters(lookupOperationFilter, cmd));

                    using (var reader = cmd.ExecuteReader())
                    {
                        operations = new LookupOperationCollection();
                        // The shared domain id is read once, before the loop, and compared with
                        // each row's DomainId to set IsReferential.
                        int lanlavikDomainId = PVContextService.GetLanlavikDomain(out businessResult);
                        while (reader.Read())
                        {
                            LookupOperation item = new LookupOperation();
                            item.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            item.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            item.KindName = SqlQueryService.GetStringFromDataReader(reader, "KindName");
                            item.NationalId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalId");
                            item.OperationKindId = SqlQueryService.GetInt32FromDataReader(reader, "OperationKindId");
                            item.SPEKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "SPEKindId");
                            item.ZNTKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ZNTKindId");
                            item.IsHarvestVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsHarvestVisible");
                            item.SupportKindId = SqlQueryService.GetInt32FromDataReader(reader, "SupportKindId");
                            int operationDomainId = SqlQueryService.GetInt32FromDataReader(reader, "DomainId");
                            item.IsReferential = (short)(operationDomainId == lanlavikDomainId ? 1 : 0);
                            item.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");

                            item.DisplayTarget = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayTarget");
                            item.DisplayDrenchVolume = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayDrenchVolume");
                            item.DisplayPMG = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayPMG");
                            item.BurryingModeId = SqlQueryService.GetNullableGuidFromDataReader(reader, "BurryingModeId");
                            item.BurryingDelayId = SqlQueryService.GetNullableGuidFromDataReader(reader, "BurryingDelayId");
                            item.MotivationId = SqlQueryService.GetNullableGuidFromDataReader(reader, "MotivationId");
                            item.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                            item.CodeEventKind = SqlQueryService.GetStringFromDataReader(reader, "CodeEventKind");
                            item.IsFertilizerQuantityVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsFertilizerQuantityVisible");
                            item.AspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                            item.PMGandDensityUnitId = SqlQueryService.GetGuidFromDataReader(reader, "PMGDensityUnitId");
                            item.DisplayBatchNumber = SqlQueryService.GetSmallIntFromDataReader(reader, "DisplayBatchNumber");
                            item.IsDepreciable = SqlQueryService.GetBoolFromDataReader(reader, "IsDepreciable");
                            item.SiexCode = SqlQueryService.GetStringFromDataReader(reader, "SiexCode");
                            item.FunctionnalRightId = SqlQueryService.GetNullableIntFromDataReader(reader, "FunctionnalRightId");
                            item.IsPostTreatment = SqlQueryService.GetBoolFromDataReader(reader, "IsPostTreatment");
                            // The stored volume is converted from the reference unit into the
                            // spray volume unit, then scaled by the surface conversion. For
                            // example, a converted value of 2 with a surface conversion of 10
                            // gives 20; with the default conversion of one it stays 2.
                            item.DrenchVolume = CommonUnitRuleDalService.ConvertFromReferenceUnit(sprayVolumeUnitId, SqlQueryService.GetNullableDecimalFromDataReader(reader, "DrenchVolume"),
                                unitConversions) * operationReferencedSurfaceUnitConversion;

                            operations.Add(item);

                            //Récupération des identifiants de domaine par opération
                            if (!domainIdsPerOperations.ContainsKey(item.Id))
                            {
                                domainIdsPerOperations.Add(item.Id, operationDomainId);
                            }
                        }
                    }
                }

                // Applique le filtre sur les rubriques fonctionnelles
                if (lookupOperationFilter.ApplyRights)
                {
                    RightRuleService.FilterEntities(operations, item => item.FunctionnalRightId,
                                        ComputeRightDalService.GetFunctions(session.Connection as Connect, businessResult, false));
                }

                // These dictionaries are keyed by operation id and filled by the three sub-loads.
                var operationSupplyKindsDic = new Dictionary<Guid, OperationSupplyKindCollection>();
                var operationEquipmentsDic = new Dictionary<Guid, OperationEquipmentCollection>();
                var operationThirdsDic = new Dictionary<Guid, OperationThirdCollection>();

                // The sub-loads are chained on the shared result through ContinueIfSuccess, in the
                // order equipments, thirds, supply kinds.
                businessResult
                    .ContinueIfSuccess(() => LoadOperationEquipments(lookupOperationFilter, session.Connection
                                                        , domainIdsPerOperations, operationEquipmentsDic));
                businessResult
                    .ContinueIfSuccess(() => LoadOperationThirds(lookupOperationFilter, session.Connection
                                                        , domainIdsPerOperations, operationThirdsDic));
                businessResult
                    .ContinueIfSuccess(() => LoadOperationSupplyKinds(lookupOperationFilter, session.Connection
                                                        , domainIdsPerOperations, operationSupplyKindsDic));


                // Each operation first receives empty collections, so one with no dictionary
                // entry, or one whose sub-load did not run, ends with empty collections instead of
                // null.
                foreach (var item in operations)
                {
                    item.OperationSupplyKinds = new OperationSupplyKindCollection();
                    item.OperationThirds = new OperationThirdCollection();
                    item.OperationEquipments = new OperationEquipmentCollection();
                    if (operationSupplyKindsDic.ContainsKey(item.Id))
                    {
                        item.OperationSupplyKinds = operationSupplyKindsDic[item.Id];
                    }
                    if (operationEquipmentsDic.ContainsKey(item.Id))
                    {
                        item.OperationEquipments = operationEquipmentsDic[item.Id];
                    }
                    if (operationThirdsDic.ContainsKey(item.Id))
                    {
                        item.OperationThirds = operationThirdsDic[item.Id];
                    }

                }

                // The session is completed only on success. Otherwise it is disposed without
                // Complete, but the operations read so far are still returned alongside the
                // violations.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return operations;
        }
        #endregion
    }
}

/*
 * Loads lookup data for units and soil kinds straight from SQL Server. Each method builds a
 * parameterised statement, reads it with a data reader and reports SQL errors through a
 * BusinessResult out parameter instead of throwing. Units are read from both the referential
 * domain returned by PVContextService and the current domain. Several joined rows per unit are
 * folded into one LookupUnit, inside a transaction scope on a local connection derived from the
 * caller's Connect. ListSoilKinds narrows soil kinds to the single level-2 region shared by a set
 * of cities. LoadSoilKinds lets a filter choose ids, a text match, the domains to read and how
 * many columns to map.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Transactions;

#nullable enable
namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Represent the service for loading lists
    /// </summary>
    public partial class LoadListService : ServiceBase, ILoadListService
    {
        #region Methods

        /// <summary>
        /// load the units
        /// </summary>
        /// <param name="lookupUnitFilter"> The Lookup unit  filter</param>
        /// <param name="connect">The connection.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>
        /// return the lookup unit list
        /// </returns>
        public LookupUnitCollection LoadUnits(LookupUnitFilter lookupUnitFilter, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The out result from the referential domain lookup replaces the one created just
            // above, so its violations, plus any added by SQL error analysis, decide at the end
            // whether the transaction scope is completed.
            int lanlavikDomainId = PVContextService.GetLanlavikDomain(out businessResult);
            int domainId = SqlQueryService.GetCurrentDomainId(true);
            bool isReferentialDisplay = false;
            LookupUnitCollection unitCollection = new LookupUnitCollection();

            // When the referential domain id is the larger one, rows are later sorted by DomainId
            // descending, otherwise ascending, so referential units always come before the current
            // domain's. Example: referential 1, current 5 sorts ascending and yields domain 1
            // first; referential 5, current 1 sorts descending and again yields 5 first.
            if (lanlavikDomainId > domainId)
            {
                isReferentialDisplay = true;
            }

            // The scope option is derived from the caller's Connect; disposing the scope without
            // Complete, as on the SqlException return or when violations exist, leaves the work
            // uncommitted.
            using (TransactionScope tran = TransactionScopeHelper.GetNewTransactionScope(Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal;

                // The local connection is handed back together with the caller's connect in the
                // finally block, so every exit path, including the early null return, releases it.
                connectLocal = Common.DalTools.DalHelper.GetConnectLocal(connect);
                try
                {
                    // Each unit can yield several rows: one per UnitVisibility row, which is an
                    // inner join so units without one are left out, and one per matching
                    // AnalysisData_Unit row through the left join. The unit kind and the joined
                    // referential numerator and analysis rows all belong to the referential
                    // domain, as the WHERE clause appended below requires.
                    string loadUnitStatement = @"SELECT PV.Unit.Id as UnitId,
                                                PV.Unit.DomainId,
                                                PV.Unit.SymbolResourceId,
												PV.Unit.Symbol, 
												PV.Unit.NameResourceId,
                                                PV.Unit.Name,
												PV_System.UnitKind.NameResourceId as UnitKindNameResourceId,
                                                PV_System.UnitKind.OrderNumber AS UnitKindOrderNumber,
												PV.Unit.UnitUsageCode as UnitUsageCode,
												PV.Unit.UnitKindCode as UnitKindCode,
												PV.Unit.UnitSystemKindCode as UnitSystemKindCode,
												PV.Unit.Code as Code,
												PV.UnitKind_ReferentialNumeratorUnit.UnitId as ReferentialUnitId,
												PV.Unit.Conversion as Conversion,
												PV.UnitVisibility.IsEquipmentUsed as IsEquipmentUsed,
												PV.UnitVisibility.IsHarvestUsed as IsHarvestUsed,
												PV.UnitVisibility.IsSupplyUsed as IsSupplyUsed,
												PV.UnitVisibility.IsPlotUsed as IsPlotUsed,
												PV.UnitVisibility.DomainId AS VisibilityDomainId,
												PV.AnalysisData_Unit.AnalysisDataId as AnalysisDataId 
										 FROM     
												PV.Unit 
										INNER JOIN PV_System.UnitKind ON (PV.Unit.UnitKindCode = PV_System.UnitKind.Code)
                                        LEFT OUTER JOIN PV.UnitKind_ReferentialNumeratorUnit ON (PV.UnitKind_ReferentialNumeratorUnit.UnitKindCode = PV_System.UnitKind.Code
                                                                                                    AND PV.UnitKind_ReferentialNumeratorUnit.DomainId = PV_System.UnitKind.DomainId)
										INNER JOIN PV.UnitVisibility ON (PV.Unit.Id = PV.UnitVisibility.UnitId)
										LEFT OUTER JOIN  PV.AnalysisData_Unit ON (PV.Unit.Id = PV.AnalysisData_Unit.UnitId AND PV.AnalysisData_Unit.DomainId = PV_System.UnitKind.DomainId)
										WHERE  PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId) ";

                    // A non-empty code restricts the result to units with exactly that code; an
                    // empty or null code adds no condition.
                    if (string.IsNullOrEmpty(lookupUnitFilter.CodeToLoad) == false)
                    {
                        loadUnitStatement += @"
												AND PV.Unit.Code = @CodeToLoad ";
                    }

                    // Under OnlyFilteredValue the ids come from the @UnitIds table parameter,
                    // which is bound below under the same condition so the statement and its
                    // parameters stay in step.
                    if (lookupUnitFilter.LoadingLevel == LoadingLevel.OnlyFilteredValue)
                    {
                        loadUnitStatement += @"
												AND PV.Unit.Id IN (SELECT Id FROM @UnitIds)";
                    }

                    // Keeps units whose system kind is metric or equals the unit system kind of
                    // the solution's country, and only visibility rows belonging to the two
                    // domains read here.
                    loadUnitStatement += @"
										AND PV_System.UnitKind.DomainId = @LanlavikDomainId
										AND (PV.UnitVisibility.DomainId IN (@LanlavikDomainId, @DomainId))
										AND (PV.Unit.UnitSystemKindCode = @Metric
											OR PV.Unit.UnitSystemKindCode IN (	SELECT PV_System.Country.UnitSystemKindCode
																				FROM PV_System.Country
																				WHERE PV_System.Country.DomainId = @LanlavikDomainId
																				AND PV_System.Country.Code = @CountryCode)
											)
										ORDER  BY PV.Unit.DomainId ";

                    if (isReferentialDisplay == true)
                    {
                        loadUnitStatement += @" DESC ";
                    }

                    // After the domain, rows sort by unit kind order, then system kind and
                    // conversion descending, then name; this is also the order of the returned
                    // collection.
                    loadUnitStatement += @", 
												PV_System.UnitKind.OrderNumber, 
												PV.Unit.UnitSystemKindCode DESC, 
												PV.Unit.Conversion DESC, 
												PV.Unit.Name;";

                    try
                    {
                        using (SqlCommand loadUnitCmd = connectLocal.CreateSqlCommand(loadUnitStatement))
                        {
                            loadUnitCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            loadUnitCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Metric", EnumHelperPV.StringValueOf(UnitSystemKind.Metric), false));
                            loadUnitCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode(), false));
                            loadUnitCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", lanlavikDomainId));
                            // @CodeToLoad is bound on every call, but the statement only
                            // references it when the code clause was appended above.
                            loadUnitCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeToLoad", lookupUnitFilter.CodeToLoad, false));
                            if (lookupUnitFilter.LoadingLevel == LoadingLevel.OnlyFilteredValue)
                            {
                                loadUnitCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnitIds", lookupUnitFilter.IdsToLoad));
                            }

                            using (SqlDataReader loadUnitDataReader = loadUnitCmd.ExecuteReader())
                            {
                                // Rows are merged into one LookupUnit only while consecutive rows
                                // share a UnitId; unitId starts null, so the first row always
                                // starts a new unit.
                                Guid? unitId = null;
                                LookupUnit? unit = null;
                                // Holds the visibility domain of the unit's first row, used to
                                // decide whether a later row's visibility flags replace the
                                // current ones.
                                int? domainIdVisibility = null;

                                while (loadUnitDataReader.Read())
                                {
                                    // A UnitId different from the previous row's starts a new unit
                                    // and fills every field from this row; otherwise the row only
                                    // contributes visibility flags or an analysis id.
                                    if (GuidHelper.IsEqual(SqlQueryService.GetGuidFromDataReader(loadUnitDataReader, "UnitId"), unitId) == false)
                                    {
                                        unit = new LookupUnit();
                                        unitId = SqlQueryService.GetGuidFromDataReader(loadUnitDataReader, "UnitId");
                                        unit.Id = unitId.Value;

                                        string nameResourceId = SqlQueryService.GetStringFromDataReader(loadUnitDataReader, "NameResourceId");
                                        string symbolResourceId = SqlQueryService.GetStringFromDataReader(loadUnitDataReader, "SymbolResourceId");

                                        // A resource id takes precedence: when set, the name is
                                        // looked up under the ReferenceResources prefix, otherwise
                                        // the stored Name column is used; the symbol follows the
                                        // same rule below.
                                        if (string.IsNullOrEmpty(nameResourceId))
                                        {
                                            unit.Name = SqlQueryService.GetStringFromDataReader(loadUnitDataReader, "Name");
                                        }
                                        else
                                        {
                                            unit.Name = ApplicationResources.Instance.GetString("ReferenceResources." + nameResourceId);
                                        }

                                        if (string.IsNullOrEmpty(symbolResourceId))
                                        {
                                            unit.Symbol = SqlQueryService.GetStringFromDataReader(loadUnitDataReader, "Symbol");
                                        }
                                        else
                                        {
                                            unit.Symbol = ApplicationResources.Instance.GetString("ReferenceResources." + symbolResourceId);
                                        }

                                        // The unit kind name has no stored fallback and always
                                        // goes through the resource lookup.
                                        unit.UnitKindName = ApplicationResources.Instance.GetString("ReferenceResources." + SqlQueryService.GetStringFromDataReader(loadUnitDataReader, "UnitKindNameResourceId"));
                                        unit.UnitKindOrder = SqlQueryService.GetInt32FromDataReader(loadUnitDataReader, "UnitKindOrderNumber");
                                        unit.UnitUsages = EnumHelperPV.EnumValueOf<UnitUsageKinds>(SqlQueryService.GetStringFromDataReader(loadUnitDataReader, "UnitUsageCode"));
                                        unit.UnitKinds = EnumHelperPV.EnumValueOf<UnitKinds>(SqlQueryService.GetStringFromDataReader(loadUnitDataReader, "UnitKindCode"));
                                        unit.UnitSystemKind = EnumHelperPV.EnumValueOf<UnitSystemKind>(SqlQueryService.GetStringFromDataReader(loadUnitDataReader, "UnitSystemKindCode"));
                                        unit.Code = SqlQueryService.GetStringFromDataReader(loadUnitDataReader, "Code");
                                        unit.ReferentialUnitId = SqlQueryService.GetGuidFromDataReader(loadUnitDataReader, "ReferentialUnitId");
                                        unit.Conversion = SqlQueryService.GetDecimalFromDataReader(loadUnitDataReader, "Conversion");

                                        // A unit counts as referential when its own DomainId is
                                        // the referential domain; otherwise IsReferential keeps
                                        // its default.
                                        if (SqlQueryService.GetIntFromDataReader(loadUnitDataReader, "DomainId") == lanlavikDomainId)
                                        {
                                            unit.IsReferential = true;
                                        }

                                        domainIdVisibility = SqlQueryService.GetIntFromDataReader(loadUnitDataReader, "VisibilityDomainId");

                                        // When the reader yields Guid.Empty for ReferentialUnitId,
                                        // the unit is made to refer to itself.
                                        if (GuidHelper.IsEqual(unit.ReferentialUnitId, Guid.Empty) == true)
                                        {
                                            unit.ReferentialUnitId = unit.Id;
                                        }

                                        // UnitUsed is always set and each usage column equal to 1
                                        // adds its flag. Example: IsHarvestUsed 1 and IsPlotUsed 1
                                        // with the others 0 gives UnitUsed | HarvestUnitUsed |
                                        // PlotUnitUsed.
                                        unit.UnitVisibility = UnitVisibilityKind.UnitUsed;

                                        if (SqlQueryService.GetSmallIntFromDataReader(loadUnitDataReader, "IsEquipmentUsed") == 1)
                                        {
                                            unit.UnitVisibility = unit.UnitVisibility | UnitVisibilityKind.EquipmentUnitUsed;
                                        }

                                        if (SqlQueryService.GetSmallIntFromDataReader(loadUnitDataReader, "IsHarvestUsed") == 1)
                                        {
                                            unit.UnitVisibility = unit.UnitVisibility | UnitVisibilityKind.HarvestUnitUsed;
                                        }

                                        if (SqlQueryService.GetSmallIntFromDataReader(loadUnitDataReader, "IsSupplyUsed") == 1)
                                        {
                                            unit.UnitVisibility = unit.UnitVisibility | UnitVisibilityKind.SupplyUnitUsed;
                                        }

                                        if (SqlQueryService.GetSmallIntFromDataReader(loadUnitDataReader, "IsPlotUsed") == 1)
                                        {
                                            unit.UnitVisibility = unit.UnitVisibility | UnitVisibilityKind.PlotUnitUsed;
                                        }

                                        // Unless the filter asks for optimisation units, the list
                                        // starts with 0 before any analysis data id from the rows
                                        // is appended.
                                        unit.AnalysisDataIds = new List<int>();
                                        if (lookupUnitFilter.UnitUsageKinds != UnitUsageKinds.OptimisationUnit)
                                        {
                                            unit.AnalysisDataIds.Add(0);
                                        }

                                        unitCollection.Add(unit);
                                    }
                                    else
                                    {
                                        int domainIdVisibility2 = SqlQueryService.GetIntFromDataReader(loadUnitDataReader, "VisibilityDomainId");

                                        // The query keeps only visibility rows of the referential
                                        // and current domains. This test therefore passes only
                                        // when the first row's visibility came from the
                                        // referential domain and this row's from the current one,
                                        // and the flags are then rebuilt from this row, not
                                        // combined. Example: referential 1, current 5, first row
                                        // visibility domain 1, this row 5: the flags become this
                                        // row's. In the opposite order the referential row is
                                        // skipped, so the current domain's flags win either way.
                                        if (domainIdVisibility2 != lanlavikDomainId && domainIdVisibility2 != domainIdVisibility)
                                        {
                                            unit.UnitVisibility = UnitVisibilityKind.UnitUsed;

                                            if (SqlQueryService.GetSmallIntFromDataReader(loadUnitDataReader, "IsEquipmentUsed") == 1)
                                            {
                                                unit.UnitVisibility = unit.UnitVisibility | UnitVisibilityKind.EquipmentUnitUsed;
                                            }

                                            if (SqlQueryService.GetSmallIntFromDataReader(loadUnitDataReader, "IsHarvestUsed") == 1)
                                            {
                                                unit.UnitVisibility = unit.UnitVisibility | UnitVisibilityKind.HarvestUnitUsed;
                                            }

                                            if (SqlQueryService.GetSmallIntFromDataReader(loadUnitDataReader, "IsSupplyUsed") == 1)
                                            {
                                                unit.UnitVisibility = unit.UnitVisibility | UnitVisibilityKind.SupplyUnitUsed;
                                            }

                                            if (SqlQueryService.GetSmallIntFromDataReader(loadUnitDataReader, "IsPlotUsed") == 1)
                                            {
                                                unit.UnitVisibility = unit.UnitVisibility | UnitVisibilityKind.PlotUnitUsed;
                                            }
                                        }
                                    }

                                    // Runs for every row, the first one included, so each joined
                                    // analysis row adds its id to the unit being built; a null
                                    // from the left join adds nothing.
                                    int? analysisDataId = SqlQueryService.GetNullableIntFromDataReader(loadUnitDataReader, "AnalysisDataId");

                                    if (analysisDataId != null)
                                    {
                                        unit.AnalysisDataIds.Add(analysisDataId.Value);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // The exception is analysed into businessResult and null is returned, so
                        // the caller sees null rather than a partial collection, and the scope is
                        // disposed without Complete.
                        SqlDataExceptionHandler<Common.List.Unit.Unit> sqlDataExceptionHandler = new SqlDataExceptionHandler<Common.List.Unit.Unit>();
                        sqlDataExceptionHandler.Analyze(sqlException, businessResult);

                        return null;
                    }

                    // Only a result without violations completes the scope; the filled collection
                    // is returned in either case.
                    if (businessResult.HasViolations() == false)
                    {
                        tran.Complete();
                    }
                }
                finally
                {
                    Common.DalTools.DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return unitCollection;
        }

        /// <summary>
        /// Returns the soil kind ids linked, in the current or referential domain, to the one
        /// level-2 region shared by the given cities that exist in the current domain. Returns null
        /// when those cities map to no region or to more than one, and on a SqlException. Only the
        /// SQL error case records anything in businessResult, so a null without violations means
        /// the region was not unique.
        /// </summary>
        public List<Guid> ListSoilKinds(HashSet<string> cityIds, out BusinessResult businessResult)
        {
            List<Guid>? regionLevel = null;
            List<Guid>? soilKindIds = null;
            string? statement;
            businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();

                // GROUP BY leaves one row per distinct region, so the row count is the number of
                // regions the found cities span.
                statement = @"SELECT   PV.City.RegionLevel2LocationId 
										  FROM     PV.City 
										  WHERE    PV.City.Id IN (SELECT code FROM @CityIds) 
											AND    PV.City.DomainId = @DomainId 
										  GROUP BY PV.City.RegionLevel2LocationId ;";

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(statement))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateStringTableParameter("@CityIds", cityIds));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader dataReader = cmd.ExecuteReader())
                        {
                            regionLevel = new List<Guid>();
                            while (dataReader.Read())
                            {
                                // A second row means the cities span more than one region and the
                                // method returns null at once. Example: two cities both in region
                                // R give one row and go on to the soil kind query; cities in R1
                                // and R2 return null when R2 is read.
                                if (regionLevel.Count < 1)
                                {
                                    regionLevel.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "RegionLevel2LocationId"));
                                }
                                else
                                {
                                    return null;
                                }
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandler<Common.List.SoilKind.SoilKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<Common.List.SoilKind.SoilKind>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);

                    return null;
                }

                // Zero rows, such as when no id matches a city in the current domain, also end in
                // null through the else branch.
                if (regionLevel.Count == 1)
                {
                    // Soil kinds are linked to the region in either the current or the referential
                    // domain; a region with no links yields an empty list, not null.
                    statement = @"SELECT PV.RegionLevel2_SoilKind.SoilKindId
										   FROM   PV.RegionLevel2_SoilKind
										   WHERE  PV.RegionLevel2_SoilKind.RegionLevel2LocationId = @regionLevel 
											 AND  (PV.RegionLevel2_SoilKind.DomainId = @DomainId OR PV.RegionLevel2_SoilKind.DomainId = @LanlavikDomainId);";

                    try
                    {
                        using (SqlCommand cmd = connect.CreateSqlCommand(statement))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@regionLevel", regionLevel[0]));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                            using (SqlDataReader dataReader = cmd.ExecuteReader())
                            {
                                soilKindIds = new List<Guid>();
                                while (dataReader.Read())
                                {
                                    soilKindIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "SoilKindId"));
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandler<Common.List.SoilKind.SoilKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<Common.List.SoilKind.SoilKind>();
                        sqlDataExceptionHandler.Analyze(sqlException, businessResult);

                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            return soilKindIds;
        }

        /// <summary>
        /// Loads the soil kind list.
        /// </summary>
        /// <param name="lookupSoilKindFilter">The soil kind filter.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>
        /// the soil kind list
        /// </returns>
        public LookupSoilKindCollection LoadSoilKinds(LookupSoilKindFilter lookupSoilKindFilter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The filter, its loading level and data kinds are checked before a connection is
            // opened; the ids or the filter value are checked only for the loading level that uses
            // them.
            ParameterHelper.CheckNullParameter(lookupSoilKindFilter, "lookupSoilKindFilter");
            ParameterHelper.CheckNullParameter(lookupSoilKindFilter.LoadingLevel, "LoadingLevel");
            ParameterHelper.CheckNullParameter(lookupSoilKindFilter.DataKinds, "DataKinds");

            if (lookupSoilKindFilter.LoadingLevel == LoadingLevel.OnlyFilteredValue)
            {
                ParameterHelper.CheckNullParameter(lookupSoilKindFilter.IdsToLoad, "soilKindIds");
            }
            else if (lookupSoilKindFilter.LoadingLevel == LoadingLevel.OnlyFilterdByCharacter)
            {
                ParameterHelper.CheckNullParameter(lookupSoilKindFilter.FilterValue, "FilterValue");
            }

            LookupSoilKindCollection? soilKindCollection = null;

            using (Connect connect = new Connect())
            {
                connect.Open();
                // The statement is built from the same filter whose fields choose the parameters
                // bound below, so a placeholder change in the query builder needs the matching
                // change here.
                string statement = GetLoadSoilKindsQuery(lookupSoilKindFilter);
                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(statement))
                    {
                        cmd.Parameters.Clear();

                        if (lookupSoilKindFilter.LoadingLevel == LoadingLevel.OnlyFilteredValue)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupSoilKindFilter.IdsToLoad));
                        }
                        else if (lookupSoilKindFilter.LoadingLevel == LoadingLevel.OnlyFilterdByCharacter)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupSoilKindFilter.FilterValue));
                        }

                        // For referential data the referential domain id is bound under the name
                        // @DomainId, so one placeholder can read either domain; for both kinds the
                        // two ids are bound separately. Any other DataKinds value binds no domain
                        // parameter.
                        if (lookupSoilKindFilter.DataKinds == DataKinds.ReferentialData)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                        }
                        else if (lookupSoilKindFilter.DataKinds == DataKinds.UserData)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        }
                        else if (lookupSoilKindFilter.DataKinds == DataKinds.ReferentialDataAndUserData)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        }

                        // CityId and RegionLevel2Code are optional and bound only when set.
                        if (lookupSoilKindFilter.CityId != null)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CityId", lookupSoilKindFilter.CityId, false));
                        }

                        if (lookupSoilKindFilter.RegionLevel2Code != null)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionLevel2Code", lookupSoilKindFilter.RegionLevel2Code, false));
                        }

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // The collection is created only once the reader opens, so an empty
                            // collection means no rows matched and null means a SqlException.
                            soilKindCollection = new LookupSoilKindCollection();

                            while (reader.Read())
                            {
                                LookupSoilKind soilKind = new LookupSoilKind();

                                soilKind.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                soilKind.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");

                                // Load the soil kind data only if needed
                                if ((lookupSoilKindFilter.SoilKindInfoLevel & SoilKindInfoLevel.OnlyIdCode) != SoilKindInfoLevel.OnlyIdCode)
                                {
                                    // These columns are read only when the OnlyIdCode bit is
                                    // absent from SoilKindInfoLevel; with it set each soil kind
                                    // carries just Id and Code.
                                    soilKind.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                    soilKind.EDISoilKind = SqlQueryService.GetIntFromDataReader(reader, "EDISoilKindId");
                                    soilKind.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                                    // IsSystem is 1 when the row's domain is the referential
                                    // domain and 0 otherwise; the lookup runs again for each row,
                                    // and its out value replaces businessResult each time.
                                    soilKind.IsSystem = (short)(SqlQueryService.GetIntFromDataReader(reader, "DomainId") == PVContextService.GetLanlavikDomain(out businessResult) ? 1 : 0);
                                    soilKind.EDISoilKindName = SqlQueryService.GetStringFromDataReader(reader, "EDISoilKindName");
                                    soilKind.Aspect = new Aspect();
                                    soilKind.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                                }

                                soilKindCollection.Add(soilKind);
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // The error is analysed into businessResult and null is returned, while the
                    // using block still disposes the connection.
                    SqlDataExceptionHandler<Common.List.SoilKind.SoilKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<Common.List.SoilKind.SoilKind>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);

                    return null;
                }
            }

            return soilKindCollection;
        }
    }
    #endregion
}
#nullable disable

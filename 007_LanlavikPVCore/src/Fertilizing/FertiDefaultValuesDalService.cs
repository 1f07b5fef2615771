/*
 * Reads and writes fertilizing default-value rows in PV.FertiDefaultValues, keyed by harvest year,
 * soil kind, tiller count and department, and reads a department's monthly reference rainfall.
 * Each public method opens its own DataAccessSession bound to a BusinessResult, runs parameterized
 * SQL, and calls Complete only while that result is still successful. Load builds its SQL from the
 * filter mode and maps each row through ReadFertiDefaultValues, or through
 * InitializeFertiDefaultValues during full synchronization. Add and Update resolve LocationId from
 * the country and department codes in the Lanlavik domain, while the rows themselves belong to the
 * current domain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.HarvestYear;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Stateless helper with no fields, so every call stands alone and shares nothing with other
    /// calls except the database.
    /// </summary>
    public static class FertiDefaultValuesDalService
    {
        #region DAL methods
        /// <summary>Load Fertilizing default values data.</summary>
        /// <param name="filter">Filter.</param>
        /// <returns>List of fertilizing data (Load request).</returns>
        public static BusinessResult<FertiDefaultValuesCollection> Load(FertiDefaultValuesFilter filter)
        {
            // A null filter is rejected here, before any connection is opened or any filter
            // property is read.
            ParameterHelper.CheckNullParameter(filter, "filter");
            // The boolean passed in says whether this is a consolidated synchronization load, and
            // the sync service checks its own parameters on that basis.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SynchronizationConsolidated);
            // The sync action is read once, before the session opens, and later decides whether
            // each row is read in full or only by Id.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            // Value is set to an empty collection up front, so an early return or an empty result
            // set still hands back a non-null collection.
            BusinessResult<FertiDefaultValuesCollection> result = new BusinessResult<FertiDefaultValuesCollection>()
            {
                Value = new FertiDefaultValuesCollection()
            };

            // The session is bound to result, so database errors raised inside it are recorded on
            // result rather than lost; leaving the block without Complete does not commit the
            // session.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Get threshold value
                BusinessResult thresholdResult = new BusinessResult();
                // The threshold is read on the session's own connection and is passed to
                // CompleteQuery and SaveLastEntityId further down.
                int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.FertiDefaultValuesLoadQuantity, session.Connection as Connect, thresholdResult);
                result.Merge(thresholdResult);
                // If reading the threshold produced an error, the method returns before any query
                // runs, and the session is disposed without Complete.
                if (result.HasViolations(BusinessViolationLevel.Error))
                {
                    return result;
                }

                // Base query shared by both filter modes. Clauses appended later use the same
                // @-prefixed keyword form (@WHERE) as this text. Department, region and country
                // rows come only from the Lanlavik domain, so a row whose LocationId has no
                // matching department there is dropped by the inner joins.
                string query = @"@SELECT PV.FertiDefaultValues.Id
,PV.FertiDefaultValues.HarvestYearId
,PV.FertiDefaultValues.SoilKindId
,PV.FertiDefaultValues.NumberOfTillersId
,PV.FertiDefaultValues.PreviousMineralizedNitrogen
,PV.FertiDefaultValues.PluvioYear
,PV.FertiDefaultValues.PluvioJanuary
,PV.FertiDefaultValues.PluvioFebruary
,PV.FertiDefaultValues.PluvioMarch
,PV.FertiDefaultValues.PluvioApril
,PV.FertiDefaultValues.PluvioMay
,PV.FertiDefaultValues.PluvioJune
,PV.FertiDefaultValues.PluvioJuly
,PV.FertiDefaultValues.PluvioAugust
,PV.FertiDefaultValues.PluvioSeptember
,PV.FertiDefaultValues.PluvioOctober
,PV.FertiDefaultValues.PluvioNovember
,PV.FertiDefaultValues.PluvioDecember
,RL2.Code AS DprtCode
,C.Code AS CountryCode
@FROM PV.FertiDefaultValues
    INNER JOIN PV.RegionLevel2 RL2 ON RL2.LocationId = PV.FertiDefaultValues.LocationId AND RL2.DomainId = @LanlavikDomainId
	INNER JOIN PV_System.RegionLevel1 RL1 ON RL1.LocationId = RL2.RegionLevel1LocationId AND RL1.DomainId = @LanlavikDomainId
	INNER JOIN PV_System.Country C ON C.LocationId = RL1.CountryLocationId AND C.DomainId = @LanlavikDomainId";

                // if filter is not SynchronizationConsolidated
                // filter by Location (Department + Country) and HarvestYearId
                // if not, load all data for Department + Country
                if (filter.FilterInfoLevels != FilterInfoLevels.SynchronizationConsolidated)
                {
                    // if CityId specify, INNER JOIN City with RegionLevel2Id and FertiDefaultValues DomainId
                    if (filter.CityId.HasValue)
                    {
                        // The City join is added only when a city is given. It keeps the
                        // department rows that hold that city, which lets the WHERE clause narrow
                        // results to the city's department.
                        query += @"
    INNER JOIN PV.City ON City.RegionLevel2LocationId = RL2.LocationId AND City.DomainId = PV.FertiDefaultValues.DomainId";
                    }

                    // Normal mode returns one harvest year of the current domain; the
                    // @HarvestYearId parameter for it is always added further down in the matching
                    // branch.
                    query += @"
@WHERE PV.FertiDefaultValues.HarvestYearId = @HarvestYearId
    AND PV.FertiDefaultValues.DomainId = @DomainId ";

                    // if CityId
                    if (filter.CityId.HasValue)
                    {
                        query += @"
    AND City.Id = @CityId ";
                    }
                }
                else
                {
                    // Consolidated synchronization starts from every row of the current domain and
                    // is narrowed only when the sync filter carries harvest year ids.
                    query += @"
@WHERE PV.FertiDefaultValues.DomainId = @DomainId ";

                    // Filter on HarvestYearIds
                    if (filter.SyncFilter.HaveHarvestYearIds)
                    {
                        // Harvest years are matched against a table-valued parameter, so a list of
                        // any length needs only one query.
                        query += @"
    AND PV.FertiDefaultValues.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
                    }
                }

                // End request
                query += ";";

                // Parameters are added to match the SQL text built above; each branch here mirrors
                // a branch of the text so that every placeholder gets a value.
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // @DomainId is used by the WHERE clause in both filter modes, so it is always
                    // added.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Department, region and country rows are looked up in the Lanlavik domain,
                    // while FertiDefaultValues rows are filtered by the current domain. That is
                    // why the two domain parameters are added separately.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    // if filter is not SynchronizationConsolidated
                    // filter by Location (Department + Country) and HarvestYearId
                    // if not, load all data for Department + Country
                    if (filter.FilterInfoLevels != FilterInfoLevels.SynchronizationConsolidated)
                    {
                        // if CityId
                        if (filter.CityId.HasValue)
                        {
                            // Added only when CityId has a value, matching the "AND City.Id =
                            // @CityId" text appended under the same condition.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CityId", filter.CityId.Value));
                        }

                        // The harvest year comes from DefaultFilterSettings, not from the sync
                        // filter used in the consolidated branch.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId));
                    }
                    else
                    {
                        // Filter on HarvestYearIds
                        if (filter.SyncFilter.HaveHarvestYearIds)
                        {
                            // Added only when HaveHarvestYearIds is true, matching the IN clause
                            // appended under the same condition; otherwise no such parameter
                            // exists on the command.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", filter.SyncFilter.HarvestYearIds));
                        }
                    }

                    // The command is completed with the table name, its key column, the threshold
                    // value and the filter before it runs, so it must be called after all filter
                    // parameters are in place.
                    SqlQueryService.CompleteQuery(command, "PV.FertiDefaultValues", "Id", thresholdValue, filter);

                    // Rows are appended to result.Value in the order the reader returns them.
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            FertiDefaultValues fertiDefaultValues;
                            // if full synchronization, only the Id is read
                            if (syncAction == SyncAction.GetServerFullSynchronizationData)
                            {
                                // A full synchronization needs only row identities, so the entity
                                // gets its Id and an empty Pluvio while every other field keeps
                                // its default.
                                fertiDefaultValues = InitializeFertiDefaultValues(SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id"));
                            }
                            else
                            {
                                // In every other case all selected columns are mapped, including
                                // the department and country codes returned by the joins.
                                fertiDefaultValues = ReadFertiDefaultValues(dataReader);
                            }

                            result.Value.Add(fertiDefaultValues);
                        }

                        // Save last read row Id in case of not full recovery
                        if (filter.FilterInfoLevels == FilterInfoLevels.SynchronizationConsolidated)
                        {
                            // In consolidated mode the Id of the last row read is saved with the
                            // threshold, so a load limited by the threshold can continue from that
                            // point on the next call.
                            SyncSqlQueryService.SaveLastEntityId(result.Value, item => item.Id, thresholdValue);
                        }
                    }
                }

                // Any error recorded on result during reading prevents Complete, so the session is
                // not committed.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Add FertiDefaultValues data.
        /// </summary>
        /// <param name="fertiDefaultValues">FertiDefaultValues.</param>
        /// <param name="filter">Filter.</param>
        /// <returns>Business result.</returns>
        public static BusinessResult Add(FertiDefaultValuesCollection fertiDefaultValues, FilterBase filter)
        {
            // Add does not check the fertiDefaultValues collection itself; an empty collection
            // runs no commands and returns a successful result.
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SynchronizationConsolidated);
            BusinessResult result = new BusinessResult();

            // Every insert runs inside this one session, and Complete is called only once, after
            // all items, so the whole batch is committed only if every row succeeded.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // LocationId is not stored on the item. It is resolved from the country code and
                // department code, through the region and country hierarchy in the Lanlavik domain.
                // If no department matches, the subquery yields NULL.
                string query = @"INSERT INTO PV.FertiDefaultValues (
     Id
    ,SoilKindId
    ,NumberOfTillersId
    ,HarvestYearId
    ,DomainId
    ,PreviousMineralizedNitrogen 
    ,PluvioYear
    ,PluvioJanuary
    ,PluvioFebruary
    ,PluvioMarch
    ,PluvioApril
    ,PluvioMay
    ,PluvioJune
    ,PluvioJuly
    ,PluvioAugust
    ,PluvioSeptember
    ,PluvioOctober
    ,PluvioNovember
    ,PluvioDecember
    ,LocationId
) 
VALUES ( 
     @Id
    ,@SoilKindId
    ,@NumberOfTillersId
    ,@HarvestYearId
    ,@DomainId
    ,@PreviousMineralizedNitrogen 
    ,@PluvioYear
    ,@PluvioJanuary
    ,@PluvioFebruary
    ,@PluvioMarch
    ,@PluvioApril
    ,@PluvioMay
    ,@PluvioJune
    ,@PluvioJuly
    ,@PluvioAugust
    ,@PluvioSeptember
    ,@PluvioOctober
    ,@PluvioNovember
    ,@PluvioDecember
    ,(SELECT RL2.LocationId
FROM PV.RegionLevel2 RL2
INNER JOIN PV_System.RegionLevel1 RL1 ON RL1.LocationId = RL2.RegionLevel1LocationId
INNER JOIN PV_System.Country C ON C.LocationId = RL1.CountryLocationId
WHERE RL2.DomainId = @LanlavikDomainId
    AND RL1.DomainId = @LanlavikDomainId
    AND C.DomainId = @LanlavikDomainId
    AND C.Code = @CountryCode
    AND RL2.Code = @DprtCode
)";

                // The subquery in the text above ends with its own ")", so this ");" closes the
                // VALUES list and ends the statement.
                query += ");";

                // One INSERT is executed per item, each with a new command built from the same SQL
                // text.
                foreach (FertiDefaultValues item in fertiDefaultValues)
                {
                    // Each command gets a full set of parameters, so no parameter value carries
                    // over from one item to the next.
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        // @DomainId stamps the inserted row with the current domain, while
                        // @LanlavikDomainId is used only by the LocationId subquery.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // The country and department codes are passed as non-nullable strings
                        // because they feed only the LocationId lookup; neither is stored as a
                        // column.
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", item.CountryCode, isNullable: false));

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId", item.SoilKindId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NumberOfTillersId", item.NumberOfTillersId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", item.HarvestYearId));
                        // RegionLevel2Code from the item is matched against RL2.Code; for example
                        // an item with country code "FR" and department code "35" gets the
                        // LocationId of the Lanlavik department whose code is "35" under country
                        // "FR".
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@DprtCode", item.RegionLevel2Code, isNullable: false));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PreviousMineralizedNitrogen", item.PreviousMineralizedNitrogen));
                        // Rainfall values are read from item.Pluvio, so every item must carry a
                        // Pluvio object; a null month or year value is written as SQL NULL.
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioYear", item.Pluvio.PluvioYear));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioJanuary", item.Pluvio.PluvioJanuary));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioFebruary", item.Pluvio.PluvioFebruary));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioMarch", item.Pluvio.PluvioMarch));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioApril", item.Pluvio.PluvioApril));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioMay", item.Pluvio.PluvioMay));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioJune", item.Pluvio.PluvioJune));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioJuly", item.Pluvio.PluvioJuly));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioAugust", item.Pluvio.PluvioAugust));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioSeptember", item.Pluvio.PluvioSeptember));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioOctober", item.Pluvio.PluvioOctober));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioNovember", item.Pluvio.PluvioNovember));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioDecember", item.Pluvio.PluvioDecember));

                        // The command is tagged with the FertiDefaultValues sync concept before it
                        // runs, and Update and Delete tag theirs the same way.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.PvfertiDefaultValues, command);
                        // The affected row count is not checked; a failed insert reaches the
                        // session's exception handler, which records it on result.
                        command.ExecuteNonQuery();
                    }
                }

                // Complete runs only if no insert recorded an error on result.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the reference rainfall for each month of one department, read from the Lanlavik
        /// domain's reference data rather than from PV.FertiDefaultValues.
        /// </summary>
        public static BusinessResult<FertiPlotPluvio> GetDefaultPluviosByDprt(string departmentCode)
        {
            BusinessResult<FertiPlotPluvio> result = new BusinessResult<FertiPlotPluvio>();
            // A null or empty department code returns a successful result at once, with no
            // database call and without setting Value.
            if (string.IsNullOrEmpty(departmentCode))
            {
                return result;
            }

            // Reference rows are matched to a department through CriteriaValue1, which holds the
            // department's LocationId. All rows are read from the Lanlavik domain.
            string query = @"
SELECT M.Code AS MonthCode, FRD.ReferenceValue
FROM PV.FertiReferenceData FRD
    INNER JOIN PV_System.FertiVariableDescription FVD ON (FVD.Id = FRD.FertiVariableDescriptionId AND FVD.DomainId = FRD.DomainId)
    INNER JOIN PV.RegionLevel2 RL2 ON RL2.LocationId = FRD.CriteriaValue1 AND RL2.DomainId = FRD.DomainId
    INNER JOIN @Months M ON ('P_' + M.Code + '_ref') = FVD.Code
WHERE RL2.Code = @DepartmentCode
    AND FRD.DomainId = @LanlavikDomainId;";

            // Unlike the other DAL methods, this one takes no filter and does no sync check before
            // opening its session.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@DepartmentCode", departmentCode, isNullable: false));
                    // The twelve month codes go in as a table parameter; the join builds 'P_' +
                    // code + '_ref', so "03" matches a variable description whose code is
                    // 'P_03_ref'. Only months with such a description and a reference row for the
                    // department come back.
                    command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Months", new List<string> { "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12" }));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // All rows are folded into one FertiPlotPluvio; if nothing matches, Value
                        // still gets an object whose months are all unset.
                        result.Value = ReadFertiPlotPluvio(dataReader);
                    }

                    // Complete is called inside the command's using block, after the reader is
                    // closed, and only when reading recorded no error.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps each row to one month of a single FertiPlotPluvio by its MonthCode. Months with no
        /// row stay at their default value, PluvioYear is never set here, and if two rows share a
        /// month code the last one read wins.
        /// </summary>
        private static FertiPlotPluvio ReadFertiPlotPluvio(DataAccessReaderResult dataReader)
        {
            var fertiPlotPluvio = new FertiPlotPluvio();
            while (dataReader.Read())
            {
                decimal? reference = null;
                // The reference value is read as an object and converted only when present, so a
                // missing value leaves that month null.
                object nullableReference = SqlQueryService.GetObjectFromDataReader(dataReader, "ReferenceValue");
                if(nullableReference != null)
                {
                    // Conversion uses the invariant culture so the result does not depend on the
                    // server's regional settings; a stored value of 45 read for month "03" ends up
                    // as 45 in PluvioMarch.
                    reference = Convert.ToDecimal(nullableReference, CultureInfo.InvariantCulture);
                }

                // The month code comes from the @Months table, so it is always one of the twelve
                // two-digit codes "01" to "12".
                string monthCode = SqlQueryService.GetStringFromDataReader(dataReader, "MonthCode");

                // The comparison is exact and ordinal, so only the zero-padded codes supplied
                // above match, and a code outside them would be ignored.
                if (monthCode.Equals("01"))
                {
                    fertiPlotPluvio.PluvioJanuary = reference;
                }
                else if (monthCode.Equals("02"))
                {
                    fertiPlotPluvio.PluvioFebruary = reference;
                }
                else if (monthCode.Equals("03"))
                {
                    fertiPlotPluvio.PluvioMarch = reference;
                }
                else if (monthCode.Equals("04"))
                {
                    fertiPlotPluvio.PluvioApril = reference;
                }
                else if (monthCode.Equals("05"))
                {
                    fertiPlotPluvio.PluvioMay = reference;
                }
                else if (monthCode.Equals("06"))
                {
                    fertiPlotPluvio.PluvioJune = reference;
                }
                else if (monthCode.Equals("07"))
                {
                    fertiPlotPluvio.PluvioJuly = reference;
                }
                else if (monthCode.Equals("08"))
                {
                    fertiPlotPluvio.PluvioAugust = reference;
                }
                else if (monthCode.Equals("09"))
                {
                    fertiPlotPluvio.PluvioSeptember = reference;
                }
                else if (monthCode.Equals("10"))
                {
                    fertiPlotPluvio.PluvioOctober = reference;
                }
                else if (monthCode.Equals("11"))
                {
                    fertiPlotPluvio.PluvioNovember = reference;
                }
                else if (monthCode.Equals("12"))
                {
                    fertiPlotPluvio.PluvioDecember = reference;
                }
            }

            // The object is returned even when the reader had no rows.
            return fertiPlotPluvio;
        }

        /// <summary>
        /// Update FertiDefaultValues data.
        /// </summary>
        /// <param name="fertiDefaultValues">FertiDefaultValues.</param>
        /// <param name="filter">Filter.</param>
        /// <returns>Business result.</returns>
        public static BusinessResult Update(FertiDefaultValuesCollection fertiDefaultValues, FilterBase filter)
        {
            // The filter is checked before the collection, so a null filter fails even when the
            // collection is null.
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SynchronizationConsolidated);
            BusinessResult result = new BusinessResult();

            // A null collection returns a successful result at once, without opening a session.
            if (fertiDefaultValues == null)
            {
                return result;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The row is found by Id within the current domain. Every listed column is
                // overwritten, so a null value on the item clears the stored value. LocationId is
                // recomputed from the codes, and the subquery yields NULL when no department
                // matches. HarvestYearId is not in the SET list and never changes.
                string query = @"UPDATE FDV SET
     FDV.SoilKindId = @SoilKindId
    ,FDV.NumberOfTillersId = @NumberOfTillersId
    ,FDV.PreviousMineralizedNitrogen = @PreviousMineralizedNitrogen
    ,FDV.PluvioYear = @PluvioYear
    ,FDV.PluvioJanuary = @PluvioJanuary
    ,FDV.PluvioFebruary = @PluvioFebruary
    ,FDV.PluvioMarch = @PluvioMarch
    ,FDV.PluvioApril = @PluvioApril
    ,FDV.PluvioMay = @PluvioMay
    ,FDV.PluvioJune = @PluvioJune
    ,FDV.PluvioJuly = @PluvioJuly
    ,FDV.PluvioAugust = @PluvioAugust
    ,FDV.PluvioSeptember = @PluvioSeptember
    ,FDV.PluvioOctober = @PluvioOctober
    ,FDV.PluvioNovember = @PluvioNovember
    ,FDV.PluvioDecember = @PluvioDecember
    ,FDV.LocationId = (SELECT RL2.LocationId
        FROM PV.RegionLevel2 RL2
        INNER JOIN PV_System.RegionLevel1 RL1 ON RL1.LocationId = RL2.RegionLevel1LocationId
        INNER JOIN PV_System.Country C ON C.LocationId = RL1.CountryLocationId
        WHERE RL2.DomainId = @LanlavikDomainId
            AND RL1.DomainId = @LanlavikDomainId
            AND C.DomainId = @LanlavikDomainId
            AND C.Code = @CountryCode
            AND RL2.Code = @DprtCode
        )
FROM PV.FertiDefaultValues FDV
WHERE FDV.DomainId = @DomainId AND FDV.Id = @Id;";

                // One UPDATE is executed per item on the shared session. An Id with no row in the
                // current domain updates nothing, and nothing here reports it.
                foreach (FertiDefaultValues item in fertiDefaultValues)
                {
                    // As in Add, each item gets a new command with a full parameter set, and all
                    // updates are committed together by the single Complete below.
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId", item.SoilKindId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NumberOfTillersId", item.NumberOfTillersId));
                        // Country and department codes are required strings here as in Add,
                        // because they drive the LocationId subquery.
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", item.CountryCode, isNullable: false));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@DprtCode", item.RegionLevel2Code, isNullable: false));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PreviousMineralizedNitrogen", item.PreviousMineralizedNitrogen));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioYear", item.Pluvio.PluvioYear));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioJanuary", item.Pluvio.PluvioJanuary));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioFebruary", item.Pluvio.PluvioFebruary));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioMarch", item.Pluvio.PluvioMarch));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioApril", item.Pluvio.PluvioApril));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioMay", item.Pluvio.PluvioMay));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioJune", item.Pluvio.PluvioJune));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioJuly", item.Pluvio.PluvioJuly));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioAugust", item.Pluvio.PluvioAugust));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioSeptember", item.Pluvio.PluvioSeptember));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioOctober", item.Pluvio.PluvioOctober));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioNovember", item.Pluvio.PluvioNovember));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PluvioDecember", item.Pluvio.PluvioDecember));

                        SyncSqlQueryService.UseContextInQuery(SyncConcept.PvfertiDefaultValues, command);
                        // The affected row count is ignored, so an update that matched nothing is
                        // not told apart from one that succeeded.
                        command.ExecuteNonQuery();
                    }
                }

                if (result.IsSuccess)
                {
                    // Committed only if none of the updates recorded an error on result.
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Delete FertiDefaultValues data.
        /// </summary>
        /// <param name="fertiDefaultValuesIds">FertiDefaultValues ids</param>
        /// <param name="filter">Filter.</param>
        /// <returns>Business result.</returns>
        public static BusinessResult Delete(List<Guid> fertiDefaultValuesIds, FilterBase filter)
        {
            // As in the other write methods, the filter's mode is passed to the sync check before
            // any database work.
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SynchronizationConsolidated);
            BusinessResult result = new BusinessResult();

            // An empty id list returns a successful result without opening a session.
            if (!fertiDefaultValuesIds.Any())
            {
                return result;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Deletes every listed Id in one statement through a table parameter, limited to
                // rows of the current domain, so ids from other domains are left untouched.
                string query = @"DELETE FDV
FROM PV.FertiDefaultValues FDV
WHERE FDV.Id IN (SELECT Id FROM @FertiDefaultValues) AND DomainId = @DomainId;";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // The ids travel as a Guid table parameter, so one command covers any number
                    // of ids.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("FertiDefaultValues", fertiDefaultValuesIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // The sync context is applied before execution, as for inserts and updates.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.PvfertiDefaultValues, command);

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Delete FertiDefaultValues related to harvest year.
        /// </summary>
        /// <returns>Business result.</returns>
        public static BusinessResult DeleteFromHarvestYears(List<Guid> harvestYearIds, ConnectBase connect)
        {
            // Only the id list is checked for null; the connection is passed to the session as
            // given.
            ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");
            BusinessResult result = new BusinessResult();

            // This session uses the caller's connection and the harvest-year exception handler
            // type, so errors are recorded in the harvest-year context on result.
            using (DataAccessSession<SqlDataExceptionHandlerHarvestYear> session = new DataAccessSession<SqlDataExceptionHandlerHarvestYear>(connect, result))
            {
                // Rows are removed by harvest year rather than by Id, limited to the current
                // domain. An empty id list still runs the statement, and the IN over an empty
                // table matches no rows.
                string query = @"DELETE FDV 
FROM PV.FertiDefaultValues FDV
WHERE FDV.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) AND DomainId = @DomainId;";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                    // No sync context is applied to this command, unlike Delete, Add and Update.
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    // Complete is called on the caller-supplied session only when no error was
                    // recorded.
                    session.Complete();
                }
            }

            return result;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Creates an entity with only its Id and an empty FertiPlotPluvio. ReadFertiDefaultValues
        /// needs that Pluvio object to set the month values, and full-synchronization rows keep it
        /// as it is.
        /// </summary>
        private static FertiDefaultValues InitializeFertiDefaultValues(Guid id)
        {
            FertiDefaultValues fertiDefaultValues = new FertiDefaultValues()
            {
                Id = id,
                Pluvio = new FertiPlotPluvio()
            };

            return fertiDefaultValues;
        }

        /// <summary>
        /// Maps one full row of the Load query into an entity; column names must match the aliases
        /// in that SELECT, such as DprtCode and CountryCode.
        /// </summary>
        private static FertiDefaultValues ReadFertiDefaultValues(DataAccessReaderResult reader)
        {
            // The Id is read through the sync service, the same way the full-synchronization path
            // reads it, so both paths identify rows alike.
            FertiDefaultValues fertiDefaultValues = InitializeFertiDefaultValues(SyncSqlQueryService.GetEntityId<Guid>(reader, "Id"));
            fertiDefaultValues.HarvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
            fertiDefaultValues.NumberOfTillersId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NumberOfTillersId");
            fertiDefaultValues.PreviousMineralizedNitrogen = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PreviousMineralizedNitrogen");
            // The DprtCode alias from the RegionLevel2 join fills RegionLevel2Code, the same
            // property that Add and Update send back as @DprtCode.
            fertiDefaultValues.RegionLevel2Code = SqlQueryService.GetStringFromDataReader(reader, "DprtCode");
            fertiDefaultValues.CountryCode = SqlQueryService.GetStringFromDataReader(reader, "CountryCode");
            fertiDefaultValues.SoilKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "SoilKindId");
            fertiDefaultValues.Pluvio.PluvioJanuary = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioJanuary");
            fertiDefaultValues.Pluvio.PluvioFebruary = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioFebruary");
            fertiDefaultValues.Pluvio.PluvioMarch = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioMarch");
            fertiDefaultValues.Pluvio.PluvioApril = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioApril");
            fertiDefaultValues.Pluvio.PluvioMay = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioMay");
            fertiDefaultValues.Pluvio.PluvioJune = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioJune");
            fertiDefaultValues.Pluvio.PluvioJuly = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioJuly");
            fertiDefaultValues.Pluvio.PluvioAugust = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioAugust");
            fertiDefaultValues.Pluvio.PluvioSeptember = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioSeptember");
            fertiDefaultValues.Pluvio.PluvioOctober = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioOctober");
            fertiDefaultValues.Pluvio.PluvioNovember = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioNovember");
            fertiDefaultValues.Pluvio.PluvioDecember = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioDecember");
            fertiDefaultValues.Pluvio.PluvioYear = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PluvioYear");
            // Every row loaded here is marked with the TeleIrrigationPlot data source kind,
            // whatever its stored values are.
            fertiDefaultValues.Pluvio.DataSourceKind = PluvioDataSourceKind.TeleIrrigationPlot;

            return fertiDefaultValues;
        }
        #endregion
    }
}

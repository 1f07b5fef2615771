/*
 * Groups plots by weather station and by variety, for a given list of plot ids, reading from the
 * PV schema and filtering by the @DomainId parameter. Both methods follow the same path. A null or
 * empty id list returns at once. Otherwise they open a data access session bound to the result and
 * pass the ids as a table parameter. Each returned row is folded into a group found by a linear
 * search of the groups built so far. The session is completed only when the result holds no
 * violations.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    public static class MileosDiagnosisDalService
    {
        public static BusinessResult<WeatherStationPlotsCollection> LoadWeatherStationPlots(List<Guid  > plotIds, ConnectBase conn)
        {
            var result = new BusinessResult<WeatherStationPlotsCollection>();
            // On null or empty input no session is opened and Value is never assigned.
            if (EnumerableHelper.IsNullOrEmpty(plotIds))
            {
                return result;
            }

            // The same result object is handed to the session and later checked for violations to
            // decide whether to call Complete.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // A plot is returned only if it has a PlotMileos row in the same domain whose
                // constructor and station code are both non-null and non-empty. Other plots appear
                // in no group.
                const string query = @"
SELECT
    P.Id PlotId,
	PM.WeatherStationConstructor Constructor,
	PM.StationConstructorCode DeviceCode
FROM PV.Plot P
INNER JOIN PV.PlotMileos PM ON PM.PlotId = P.Id AND PM.DomainId = P.DomainId
WHERE P.DomainId = @DomainId 
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND (PM.WeatherStationConstructor IS NOT NULL AND PM.WeatherStationConstructor <> '')
    AND (PM.StationConstructorCode IS NOT NULL AND PM.StationConstructorCode <> '');";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (var dr = cmd.ExecuteReader())
                    {
                        // Value is set once the reader opens, so a query with no matching rows
                        // yields an empty collection rather than an unset value.
                        result.Value = new WeatherStationPlotsCollection();
                        while (dr.Read())
                        {
                            string constructor = dr.GetStringValue("Constructor");
                            string deviceCode = dr.GetStringValue("DeviceCode");
                            // The match uses case-sensitive ordinal equality on both fields. For
                            // example, rows (A,1,p1), (A,1,p2) and (A,2,p3) give two groups:
                            // {p1,p2} and {p3}.
                            var elt = result.Value.FirstOrDefault(item =>
                            {
                                return item.Constructor.Equals(constructor) && item.DeviceCode.Equals(deviceCode);
                            });
                            
                            if (elt == null)
                            {
                                elt = new WeatherStationPlots
                                {
                                    Constructor = constructor,
                                    DeviceCode = deviceCode,
                                    PlotIds = new List<Guid>()
                                };
                                result.Value.Add(elt);
                            }

                            // PlotIds is a List here, so a plot id repeated across rows is stored
                            // each time it appears.
                            elt.PlotIds.Add(dr.GetGuidValue("PlotId"));
                        }
                    }
                }

                // When violations were recorded, Complete is skipped and the session is disposed
                // without completing.
                if (!result.HasViolations())
                    session.Complete();
            }
            return result;
        }

        public static BusinessResult<VarietyPlotsCollection> LoadVarietyPlots(List<Guid> plotIds, ConnectBase conn)
        {
            var result = new BusinessResult<VarietyPlotsCollection>();
            if (EnumerableHelper.IsNullOrEmpty(plotIds))
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // The PlotMileos join only filters: plots without such a row are excluded, and
                // none of its columns are read. The variety must be in the same domain and have a
                // non-empty code.
                const string query = @"
SELECT
    P.Id PlotId,
	V.Code VarietyCode
FROM PV.Plot P
INNER JOIN PV.PlotMileos PM ON PM.PlotId = P.Id AND PM.DomainId = P.DomainId
INNER JOIN PV.Variety V ON V.VarietyId = P.VarietyId AND V.DomainId = P.DomainId
WHERE P.DomainId = @DomainId 
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND V.Code IS NOT NULL 
    AND V.Code <> '';";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (var dr = cmd.ExecuteReader())
                    {
                        result.Value = new VarietyPlotsCollection();
                        while (dr.Read())
                        {
                            string varietyCode = dr.GetStringValue("VarietyCode");
                            var elt = result.Value.FirstOrDefault(item =>
                            {
                                // The grouping key is the variety code alone, compared
                                // case-sensitively.
                                return item.VarietyCode.Equals(varietyCode);
                            });

                            if (elt == null)
                            {
                                elt = new VarietyPlots
                                {
                                    VarietyCode = varietyCode,
                                    PlotIds = new HashSet<Guid>()
                                };
                                result.Value.Add(elt);
                            }

                            elt.PlotIds.Add(dr.GetGuidValue("PlotId"));
                        }
                    }
                }

                // This uses the same completion rule as the weather-station load.
                if (!result.HasViolations())
                    session.Complete();
            }
            return result;
        }
    }
}

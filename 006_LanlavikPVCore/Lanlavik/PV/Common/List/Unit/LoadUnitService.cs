/*
 * Reads single units from PV.Unit: the surface unit a domain sets for a plot kind, the ton of the
 * Lanlavik domain, and a unit by id. Each static method runs one parameterized query, reads at
 * most one row into a Unit, and completes its data session only when the business result reports
 * success. The surface-unit reader returns the unit with an out BusinessResult, the other two wrap
 * it in BusinessResult<Unit>, and the instance overload forwards with a null connection.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>Reads units the settings point at.</summary>
    public partial class LoadUnitService : ILoadUnitService
    {
        /// <summary>The surface unit set for the plot kind in the domain's unit settings (PV.PlotKindSurfaceUnit); null when none is set.</summary>
        public static Unit LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType plotKind, ConnectBase connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // INNER JOIN: a setting whose UnitId has no PV.Unit row yields no row, so the method
            // returns null as if nothing were set. Code is not selected, so the returned Unit
            // leaves it unset.
            const string sql = @"
SELECT PV.Unit.Id, PV.Unit.Name, PV.Unit.Symbol, PV.Unit.Conversion
FROM PV.PlotKindSurfaceUnit
    INNER JOIN PV.Unit ON PV.Unit.Id = PV.PlotKindSurfaceUnit.UnitId
WHERE PV.PlotKindSurfaceUnit.DomainId = @DomainId
    AND PV.PlotKindSurfaceUnit.PlotKindId = @PlotKindId
";
            // Stays null when the query returns no row.
            Unit unit = null;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            using (var command = session.CreateSqlCommand(sql))
            {
                // Uses CreateDomainIdParameter, whereas GetTonUnit filters on the Lanlavik domain
                // id.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The enum is sent as its int value, so it must match PlotKindId; a member of
                // value 2 queries PlotKindId 2.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotKindId", (int)plotKind));
                using (var reader = command.ExecuteReader())
                {
                    // Only the first row is read; further settings for the same domain and plot
                    // kind are ignored.
                    if (reader.Read())
                    {
                        // Conversion is read with 0m as its GetValue default.
                        unit = new Unit
                        {
                            Id = reader.GetGuidValue("Id"),
                            Name = reader.GetStringValue("Name"),
                            Symbol = reader.GetStringValue("Symbol"),
                            Conversion = reader.GetValue("Conversion", 0m),
                        };
                    }
                }

                // Complete is skipped when the result reports failure; the unit, possibly null, is
                // still returned.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return unit;
        }

        /// <summary>The surface unit set for the plot kind, read on a connection of the service's own.</summary>
        public Unit LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType plotKind, out BusinessResult businessResult)
        {
            // Forwards with a null connection; callers holding a ConnectBase call the static
            // overload to reuse it.
            return LoadPlotKindSurfaceUnit(plotKind, null, out businessResult);
        }

        /// <summary>The ton (Mileos yields are sent in tons): the reference unit whose symbol is "t", with its conversion; a null value when the reference has none.</summary>
        public static BusinessResult<Unit> GetTonUnit(ConnectBase connect)
        {
            // Value stays null unless a row is read.
            BusinessResult<Unit> result = new BusinessResult<Unit>();
            // Matches the symbol exactly within the Lanlavik domain; TOP 1 keeps one row, and with
            // no ORDER BY, which of several units with symbol t comes back is up to the database.
            const string sql = @"
SELECT TOP 1 PV.Unit.Id, PV.Unit.Name, PV.Unit.Symbol, PV.Unit.Conversion, PV.Unit.Code
FROM PV.Unit
WHERE PV.Unit.DomainId = @LanlavikDomainId
    AND PV.Unit.Symbol = @Symbol
";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            using (var command = session.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Symbol", "t"));
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Unlike LoadPlotKindSurfaceUnit, Code is read too.
                        result.Value = new Unit
                        {
                            Id = reader.GetGuidValue("Id"),
                            Name = reader.GetStringValue("Name"),
                            Symbol = reader.GetStringValue("Symbol"),
                            Conversion = reader.GetValue("Conversion", 0m),
                            Code = reader.GetStringValue("Code"),
                        };
                    }
                }

                // Failure leaves the session uncompleted, but the result, with any Value already
                // read, is still returned.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>The unit of the id, of the Lanlavik domain or the current one; a null value when none has it.</summary>
        public static BusinessResult<Unit> GetUnit(Guid unitId, ConnectBase connect)
        {
            BusinessResult<Unit> result = new BusinessResult<Unit>();
            // The id is matched in either the Lanlavik domain or the current one; TOP 1 keeps a
            // single row when both hold it.
            const string sql = @"
SELECT TOP 1 PV.Unit.Id, PV.Unit.Name, PV.Unit.Symbol, PV.Unit.Conversion, PV.Unit.Code
FROM PV.Unit
WHERE PV.Unit.Id = @UnitId
    AND PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId)
";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            using (var command = session.CreateSqlCommand(sql))
            {
                // Three parameters: the id and the two domain ids the IN list needs.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", unitId));
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                using (var reader = command.ExecuteReader())
                {
                    // No row leaves result.Value null; this method adds no error for a missing
                    // unit.
                    if (reader.Read())
                    {
                        result.Value = new Unit
                        {
                            Id = reader.GetGuidValue("Id"),
                            Name = reader.GetStringValue("Name"),
                            Symbol = reader.GetStringValue("Symbol"),
                            Conversion = reader.GetValue("Conversion", 0m),
                            Code = reader.GetStringValue("Code"),
                        };
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
    }
}

using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>Reads units the settings point at.</summary>
    public partial class LoadUnitService
    {
        /// <summary>The surface unit set for the plot kind in the domain's unit settings (PV.PlotKindSurfaceUnit); null when none is set.</summary>
        public static Unit LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType plotKind, ConnectBase connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            const string sql = @"
SELECT PV.Unit.Id, PV.Unit.Name, PV.Unit.Symbol, PV.Unit.Conversion
FROM PV.PlotKindSurfaceUnit
    INNER JOIN PV.Unit ON PV.Unit.Id = PV.PlotKindSurfaceUnit.UnitId
WHERE PV.PlotKindSurfaceUnit.DomainId = @DomainId
    AND PV.PlotKindSurfaceUnit.PlotKindId = @PlotKindId
";
            Unit unit = null;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            using (var command = session.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PlotKindId", (int)plotKind));
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        unit = new Unit
                        {
                            Id = reader.GetGuidValue("Id"),
                            Name = reader.GetStringValue("Name"),
                            Symbol = reader.GetStringValue("Symbol"),
                            Conversion = reader.GetValue("Conversion", 0m),
                        };
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return unit;
        }
    }
}

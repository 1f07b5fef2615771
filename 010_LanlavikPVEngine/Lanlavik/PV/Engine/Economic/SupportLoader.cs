using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Economic
{
    /// <summary>
    /// Reads the supports of an economic computation: for each support, the plot made on it (its farm, the farm's
    /// group, its harvest year, kind and surface).
    /// </summary>
    public class SupportLoader
    {
        private readonly BusinessResult _businessResult;
        private readonly ConnectBase _connect;

        public SupportLoader(BusinessResult businessResult, ConnectBase connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        /// <summary>
        /// The supports of the given ids that have a plot; a support with several plots (a main plot and the crops
        /// sown under it) takes the plot of the lowest kind. No id, no query.
        /// </summary>
        public Supports Load(IEnumerable<Guid> supportIds)
        {
            var result = new Supports();
            if (supportIds == null || !supportIds.Any())
            {
                return result;
            }

            const string sql = @"
SELECT
    PV.Plot.SupportId,
    PV.Plot.FarmId,
    PV.Farm.FarmGroupId,
    PV.Plot.HarvestYearId,
    PV.Plot.PVPlotKindId,
    PV.Plot.Surface
FROM PV.Plot
    INNER JOIN PV.Farm ON PV.Farm.DomainId = PV.Plot.DomainId AND PV.Farm.FarmId = PV.Plot.FarmId
WHERE
    PV.Plot.DomainId = @DomainId
    AND PV.Plot.SupportId IN (SELECT Id FROM @SupportIds)
ORDER BY PV.Plot.SupportId, PV.Plot.PVPlotKindId DESC
";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            using (var command = session.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds.Distinct().ToList()));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Rows of one support come highest kind first: the last one read (the lowest kind) stays.
                        result.Add(new Support
                        {
                            Id = reader.GetGuidValue("SupportId"),
                            FarmId = reader.GetGuidValue("FarmId"),
                            FarmGroupId = reader.GetValue("FarmGroupId", Guid.Empty),
                            HarvestYearId = reader.GetGuidValue("HarvestYearId"),
                            PVPlotKind = (PVPlotKinds)reader.GetValue<int>("PVPlotKindId"),
                            Surface = reader.GetValue("Surface", 0m),
                        });
                    }
                }

                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
    }
}

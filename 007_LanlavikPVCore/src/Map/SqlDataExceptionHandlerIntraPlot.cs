/*
 * SQL exception handler typed on IntraPlotDataSource whose foreign-key analysis override does
 * nothing, adding nothing to the business result.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map
{
    public class SqlDataExceptionHandlerIntraPlot : SqlDataExceptionHandler<IntraPlotDataSource>
    {

        public override void ForeignKeyAnalysis(SqlBusinessViolation err, IntraPlotDataSource entity, BusinessResult businessResult)
        {
        }
    }
}

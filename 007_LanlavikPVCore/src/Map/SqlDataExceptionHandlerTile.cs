using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Class used to analyse SQLException and transform it into BusinessViolation
    /// </summary>
    [DbExceptionHandlerAnalyserMethodGroup("Tile"), SqlClientDbExceptionHandlerAnalyserMethodGroup("Tile")]
    public class SqlDataExceptionHandlerTile : SqlDataExceptionHandler<Tile>
    {
    }
}

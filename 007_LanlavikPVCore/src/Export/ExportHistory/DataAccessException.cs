/*
 * Two empty sealed subclasses of SqlDataExceptionHandler, one per entity type, used as the data
 * access sessions' type arguments.
 */
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Export.ExportHistory
{
    public sealed class SqlDataExceptionHandlerExportHistoryFarm : SqlDataExceptionHandler<Common.Export.ExportHistoryFarm>
    {
    }

    public sealed class SqlDataExceptionHandlerExportHistory : SqlDataExceptionHandler<Common.Export.ExportHistory>
    {
    }
}

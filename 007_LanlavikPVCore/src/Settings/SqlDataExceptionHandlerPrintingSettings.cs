/*
 * Binds the generic SQL exception handler to PrintingSettings without adding members.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    public class SqlDataExceptionHandlerPrintingSettings : SqlDataExceptionHandler<PrintingSettings>
    {
    }
}

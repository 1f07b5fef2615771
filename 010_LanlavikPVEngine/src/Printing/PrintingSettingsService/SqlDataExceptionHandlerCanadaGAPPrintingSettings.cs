namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.DalTools;

    /// <summary>
    /// Sql exception handler.
    /// </summary>
    public class SqlDataExceptionHandlerCanadaGAPPrintingSettings : SqlDataExceptionHandler<CanadaGAPPrintingSettings>
    {
    }
}

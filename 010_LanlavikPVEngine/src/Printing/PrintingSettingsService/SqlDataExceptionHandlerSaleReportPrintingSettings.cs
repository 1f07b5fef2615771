namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.DalTools;

    /// <summary>
    /// Sql exception handler.
    /// </summary>
    public class SqlDataExceptionHandlerSaleReportPrintingSettings : SqlDataExceptionHandler<SaleReportPrintingSettings>
    {
        /// <summary>
        /// Foreign key analysis.
        /// </summary>
        /// <param name="err">The err.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="businessResult">The business result.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, SaleReportPrintingSettings entity, BusinessResult businessResult)
        {
            // This only calls the base analysis, so foreign key errors are handled exactly as in
            // the generic handler.
            base.ForeignKeyAnalysis(err, entity, businessResult);
        }
    }
}

/*
 * Exception handler for import parameter entities whose foreign-key analysis does exactly what the
 * base SqlDataExceptionHandler does; ImportRasterDalService uses it to turn SQL errors into
 * violations.
 */
using Lanlavik.PV.Common.Import;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Import
{
    public class SqlDataExceptionHandlerImportParameters : SqlDataExceptionHandler<ImportParameters>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, ImportParameters entity, BusinessResult businessResult)
        {
            base.ForeignKeyAnalysis(err, entity, businessResult);
        }
    }
}

/*
 * Company-specific SQL exception handler that supplies the Company entity type to the Third
 * handler and leaves foreign-key analysis entirely to the base implementation.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Company;

namespace Lanlavik.PV.Core.Third.Company
{
    public class SqlDataExceptionHandlerCompany : SqlDataExceptionHandlerThird<Lanlavik.PV.Common.Third.Company.Company>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Third.Company.Company entity, BusinessResult businessResult)
        {
            base.ForeignKeyAnalysis(err, entity, businessResult);
        }
    }
}

/*
 * Reports a SQL foreign-key violation for any entity type as a business error on the supplied
 * result.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.Farm
{
    public class SqlDataExceptionHandlerFarmGroup : SqlDataExceptionHandler<object>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, object entity, BusinessResult businessResult)
        {
            // The constraint's name is the only detail the error carries.
            businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, err.ConstraintName);
            
        }
    }

}

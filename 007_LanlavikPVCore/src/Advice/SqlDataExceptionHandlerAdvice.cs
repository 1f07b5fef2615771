using Lanlavik.Data;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Advice
{
    /// <summary>
    /// Analyzes SqlException for Advice Sql commands.
    /// </summary>
    public class SqlDataExceptionHandlerAdvice : SqlDataExceptionHandler<Common.Advice.Advice>
    {
        /// <summary>
        /// Analyzes foreign keys.
        /// </summary>
        /// <param name="err">SQL exception.</param>
        /// <param name="entity">Advice.</param>
        /// <param name="businessResult">Tells if the operation succeeded.</param>
        public override void ForeignKeyAnalysis(Data.SqlClient.SqlBusinessViolation err, Common.Advice.Advice entity, BusinessResult businessResult)
        {
            // Advice adds no foreign key rules of its own; everything goes to the base handler.
            base.ForeignKeyAnalysis(err, entity, businessResult);
        }
    }
}

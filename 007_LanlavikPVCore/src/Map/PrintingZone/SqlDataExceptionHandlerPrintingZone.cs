/*
 * Turns a database foreign key violation raised while writing a printing zone into a business
 * error. This override handles only the farm foreign key, using one message key either bound to
 * the zone's FarmId or added unbound when no zone is known.
 */
using System.Data.Common;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Map.PrintingZone;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    using PrintingZone = Lanlavik.PV.Common.Map.PrintingZone;

    /// <summary>
    /// Handler for printing zone sql data exceptions.
    /// </summary>
    public class SqlDataExceptionHandlerPrintingZone : SqlDataExceptionHandler<PrintingZone.PrintingZone>
    {
        /// <summary>
        /// Check foreign key.
        /// </summary>
        /// <param name="err">SqlBusiness Violation</param>
        /// <param name="entity">printing zone</param>
        /// <param name="businessResult">Business Result</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PrintingZone.PrintingZone entity, BusinessResult businessResult)
        {
            // Any other constraint name adds nothing to the result in this override.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PrintingZone.FK_PrintingZone_Farm_FarmId)
            {
                // With an entity the error is bound to its FarmId property, and without one the
                // same error kind and message key are added unbound.
                if (entity != null)
                    businessResult.AddError<Guid>(() => entity.FarmId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.PrintingZone.Message.PrintingZoneDalFKFarm");
                else
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.PrintingZone.Message.PrintingZoneDalFKFarm");
            }
        }
    }
}

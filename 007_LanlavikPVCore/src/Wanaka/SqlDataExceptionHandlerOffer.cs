/*
 * Turns a SQL foreign-key violation on a WanakaOffer into a business error. Only the domain key is
 * recognised (ordinal name match); the error is tied to the offer's Id when the entity is known,
 * else added without a property. Other constraints add nothing.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Wanaka;

namespace Lanlavik.PV.Core.Wanaka
{
    public class SqlDataExceptionHandlerOffer : SqlDataExceptionHandler<WanakaOffer>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, WanakaOffer entity, BusinessResult businessResult)
        {
            if (string.Equals(err.ConstraintName, Common.DatabaseConstraint.WanakaOffer.FK_WanakaOffer_Domain_DomainId, StringComparison.Ordinal))
            {
                if (entity != null)
                    businessResult.AddError<Guid>(() => entity.Id, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                else
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
            }
        }
    }
}

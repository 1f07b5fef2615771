/*
 * Turns SQL foreign-key violations raised for a SupplyEntry into business errors by overriding the
 * foreign-key hook of the generic SQL exception handler. Each of three constraint names (farm,
 * third, harvest year) maps to an FKViolation error, tied to the matching description property
 * when the entity is known and added without a property otherwise. Any other constraint name adds
 * no error here.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using System;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Provides a SupplyEntry specific SQL Error Handler.
    /// </summary>
    public class SqlDataExceptionHandlerSupplyEntry : SqlDataExceptionHandler<SupplyEntry>
    {
        #region Overridden methods

        /// <summary>
        /// Foreign key violations handling
        /// </summary>
        /// <param name="err">Error object</param>
        /// <param name="entity">PV entity object</param>
        /// <param name="businessResult">Business result</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, SupplyEntry entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == Common.DatabaseConstraint.SupplyEntry.FK_SupplyEntry_Farm_FarmId)
            {
                // Without an entity there is no property to point at, so the else branch records
                // the error on the result as a whole.
                if (entity != null)
                {
                    // The lambda names FarmId as the field the error belongs to.
                    businessResult.AddError<Guid>(() => entity.SupplyEntryDescription.FarmId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }

            if (err.ConstraintName == Common.DatabaseConstraint.SupplyEntry.FK_SupplyEntry_Third_ThirdId)
            {
                if (entity != null)
                {
                    // ThirdId is nullable, so the type argument is Guid? here, unlike the Guid
                    // used for FarmId and HarvestYearId.
                    businessResult.AddError<Guid?>(() => entity.SupplyEntryDescription.ThirdId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);                    
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);                 
                }
            }

            if (err.ConstraintName == Common.DatabaseConstraint.SupplyEntry.FK_SupplyEntry_HarvestYear_HarvestYearId)
            {
                if (entity != null)
                {
                    businessResult.AddError<Guid>(() => entity.SupplyEntryDescription.HarvestYearId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                    
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);                  
                }
            }
        }

        #endregion
    }
}

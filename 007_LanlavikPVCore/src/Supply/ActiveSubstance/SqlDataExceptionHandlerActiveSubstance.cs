/*
 * Adds one foreign-key case to the generic SQL exception handler used by the active substance data
 * sessions. The base analysis runs first. A violation of the constraint linking an active
 * substance ceiling to its crop then adds a specific message as a Required error on the entity
 * when one is given, and otherwise as a general foreign-key violation.
 */
using System.Linq.Expressions;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// Gère les violations rencontrées lors du traitement de données SQL
    /// </summary>
    public class SqlDataExceptionHandlerActiveSubstance : SqlDataExceptionHandler<Common.Supply.ActiveSubstance.ActiveSubstance>
    {
        /// <inheritdoc/>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Supply.ActiveSubstance.ActiveSubstance entity, BusinessResult businessResult)
        {
            // Base handling always runs first, so the crop message comes in addition to what the
            // base records.
            base.ForeignKeyAnalysis(err, entity, businessResult);

            if (err.ConstraintName == Common.DatabaseConstraint.ActiveSubstanceCeiling.FK_ActiveSubstanceCeiling_Crop_CropId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity, BusinessErrorKindsPV.FieldRef.Required, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceCeilingFKCrop");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.ActiveSubstance.Message.ActiveSubstanceCeilingFKCrop");
                }
            }
        }
    }
}

/*
 * Turns a SQL foreign-key violation on ExclusionCause into business violations. The base handler
 * runs first. When the violated constraint is the FarmGroup foreign key, an FK error is added in
 * one of two places: on the entity's FarmGroupId property when an entity is given, or on the
 * result as a whole when the entity is null.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Map.Spreading;

using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;
using ExclusionCauseFilter = Lanlavik.PV.Common.Map.Spreading.ExclusionCauseFilter;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Classe SqlDataExceptionHandlerExclusionCause.
    /// </summary>
    public class SqlDataExceptionHandlerExclusionCause : Common.DalTools.SqlDataExceptionHandler<ExclusionCause>
    {
        #region Public methods
        /// <summary>
        /// Analyse l'erreur FK.
        /// </summary>
        /// <param name="err">L'erreur.</param>
        /// <param name="entity">L'entité.</param>
        /// <param name="businessResult">Le BusinessResult.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, ExclusionCause entity, Lanlavik.Data.BusinessResult businessResult)
        {
            // The base analysis runs first so its generic handling still applies. This method only
            // adds to it.
            base.ForeignKeyAnalysis(err, entity, businessResult);

            // Rule Clé étrangère de la table ExclusionCause : FK_ExclusionCause_FarmGroup_FarmGroupId 
            if (err.ConstraintName == DatabaseConstraint.ExclusionCause.FK_ExclusionCause_FarmGroup_FarmGroupId)
            {
                if (entity != null)
                {
                    // The violation is keyed by entity and by the property name taken from nameof,
                    // so it lands on FarmGroupId.
                    businessResult.EntitiesRef[entity].PropertiesRef[nameof(entity.FarmGroupId)].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, FKViolationMessage);
                }
                else
                {
                    // With no entity to attach to, the error is recorded at the result level.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, FKViolationMessage);
                }
            }
        }
        #endregion Public methods
    }
}

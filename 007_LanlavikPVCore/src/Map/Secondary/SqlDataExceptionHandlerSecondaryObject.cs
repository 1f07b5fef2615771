using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.Data.SqlClient;


namespace Lanlavik.PV.Core.Map.Secondary
{
    /// <summary>
    /// Maps the foreign-key violation on the farm group of a secondary object to a business error;
    /// other constraints are left to the base handler.
    /// </summary>
    public class SqlDataExceptionHandlerSecondaryObject : SqlDataExceptionHandler<Common.Map.Secondary.SecondaryObject>
    {
        #region public methods

        /// <summary>
        /// Fichage des violations lancées par SQL dans BusinessResult, en cas d'erreur levée par SQL
        /// </summary>
        /// <param name="err">erreur </param>
        /// <param name="entity">entité à enrichir</param>
        /// <param name="businessResult">résultat regroupant erreurs métier</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Map.Secondary.SecondaryObject entity, BusinessResult businessResult)
        {
            // The base analysis runs first, so generic handling is recorded before the farm-group
            // specific violation is added.
            base.ForeignKeyAnalysis(err, entity, businessResult);
            //Violation de Clé étrangère
            if (err.ConstraintName == SecondaryObject.FK_SecondaryObject_FarmGroup_FarmGroupId)
            {
                // With an entity the violation is attached to its FarmGroupId property; without
                // one it goes to the result-level violations.
                var bvCollection = entity != null ? 
                    businessResult.EntitiesRef[entity].PropertiesRef["FarmGroupId"].Violations
                    : businessResult.Violations;

                bvCollection.Add(BusinessErrorKindsPV.SQL.FKViolation,
                                 BusinessViolationLevel.Error,
                                 FKViolationMessage);
            }
        }

        #endregion public methods
    }
}

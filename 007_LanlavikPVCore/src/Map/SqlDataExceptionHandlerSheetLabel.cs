using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Assistant pour traduire les exceptions SQL en messages conviviaux.
    /// </summary>
    public class SqlDataExceptionHandlerSheetLabel : SqlDataExceptionHandler<SheetLabel>
    {
        #region Public

        /// <summary>
        /// Analyse des violations des contraintes relationnelles.
        /// </summary>
        /// <param name="err">L'erreur SQL.</param>
        /// <param name="entity">L'entité impliqué dans l'erreur, peut être nulle.</param>
        /// <param name="businessResult">Le résultat métier sur lequel ajouter un résultat d'analyse.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, SheetLabel entity, BusinessResult businessResult)
        {
            // Only the VariableId foreign key is translated; any other constraint adds no
            // violation from this override.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.SheetLabel.FK_SheetLabel_Variable_VariableId)
            {
                // When the entity is known, the message goes on that entity so the client can
                // point at the offending label; otherwise it becomes a global violation.
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.SheetLabel.Message.SheetLabelFKVariable");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.SheetLabel.Message.SheetLabelFKVariable");
                }
            }
        }

        #endregion
    }
}

/*
 * Turns SQL foreign-key violations raised while writing SNA rows into business errors, and
 * SyncSnaService opens its write sessions with this handler. Only the FK_Sna_Farm_FarmId
 * constraint is matched here; any other constraint adds nothing in this override.
 */
namespace Lanlavik.PV.Core.Map.SNA
{
    using Lanlavik.Data;

    using Lanlavik.Data.SqlClient;

    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.SNA;
    using System.Linq.Expressions;
    /// <summary>
    /// Lève des erreurs métiers si l'erreur SQL correspond à une violation de contrainte d'intégrité (unique, clé primaire...)
    /// </summary>
    public class SqlDataExceptionHandlerSna : SqlDataExceptionHandler<Sna>
    {
        /// <inheritdoc/>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Sna entity, BusinessResult businessResult) 
        {
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Sna.FK_Sna_Farm_FarmId) 
            {             
                // When the failing entity is known, the error is tied to its FarmId property;
                // otherwise a general error with the same kind and message key is added.
                if (entity != null)
                {
                    businessResult.AddError(() => entity.FarmId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.SNA.Sna.DalFKFarm");
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.SNA.Sna.DalFKFarm");
                }
            }
        }
    }
}

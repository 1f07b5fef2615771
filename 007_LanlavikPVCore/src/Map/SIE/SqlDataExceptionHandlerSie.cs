/*
 * Turns SQL foreign-key violations raised for SIE rows into business errors. The farm constraint
 * and the islet constraint each add an FKViolation error with their own message key. When an
 * entity is supplied, the error is attached to its FarmId or IsletId property; otherwise it is
 * added without a property. Both checks run independently, and a constraint name matching neither
 * adds no error here.
 */
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.SIE;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Map.SIE
{
    using SIE = Lanlavik.PV.Common.Map.SIE.SIE;

    /// <summary>
    /// Classe spécifique de gestion des erreurs SQL pour le SIE
    /// </summary>
    public class SqlDataExceptionHandlerSie : SqlDataExceptionHandler<SIE>
    {
        /// <summary>
        /// Traitement spécifique d'analyse des erreurs FK
        /// </summary>
        public override void ForeignKeyAnalysis( SqlBusinessViolation err, SIE entity, BusinessResult businessResult )
        {
            if ( err.ConstraintName.Equals(DatabaseConstraint.Sie.FK_Sie_Farm_FarmId) )
            {
                if ( entity != null )
                {
                    // The property expression ties the error to the FarmId field of the entity
                    // being saved.
                    businessResult.AddError( () => entity.FarmId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.SIE.Message.DalFKFarm" );
                }
                else
                {
                    businessResult.AddError( BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.SIE.Message.DalFKFarm" );
                }
            }

            if ( err.ConstraintName.Equals(DatabaseConstraint.Sie.FK_Sie_Islet_IsletId) )
            {
                if ( entity != null )
                {
                    businessResult.AddError( () => entity.IsletId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.SIE.Message.DalFKIslet" );
                }
                else
                {
                    businessResult.AddError( BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.SIE.Message.DalFKIslet" );
                }
            }
        }
    }
}

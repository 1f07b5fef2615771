/*
 * Turns SQL foreign-key violations raised while saving a farm into business errors. Two
 * farm-related constraints are matched by name, each adding an FKViolation error. The base
 * analysis then runs in every case, so constraints not matched here are still handled there.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Specialises the third-party handler for Farm entities by overriding only the foreign-key
    /// step.
    /// </summary>
    public class SqlDataExceptionHandlerFarm : SqlDataExceptionHandlerThird<Lanlavik.PV.Common.Third.Farm.Farm>
    {
        /// <summary>
        /// Gère les exceptions relatives aux clés étrangères
        /// </summary>
        /// <param name="err">Erreur de base de données</param>
        /// <param name="entity">Objet en erreur</param>
        /// <param name="businessResult">Résultat fonctionnel</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Third.Farm.Farm entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Farm.FK_Farm_Farm_PurchaseFarmId)
            {
                // When the violation cannot be tied to one farm, entity is null, so the error is
                // added without a field reference.
                if (entity != null)
                {
                    businessResult.AddError(() => entity.Description.PurchaseFarmId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Third.Farm.Message.FarmDalFKPurchaseFarm");
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Third.Farm.Message.FarmDalFKPurchaseFarm");
                }
            }
            // A separate if rather than else-if, so this check runs even after the previous one
            // matched; it reuses the purchase-farm field and message key.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PERMethanation.FK_PERMethanation_Farm_FarmId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.Description.PurchaseFarmId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Third.Farm.Message.FarmDalFKPurchaseFarm");
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Third.Farm.Message.FarmDalFKPurchaseFarm");
                }
            }

            // Analyse des FK de la base
            base.ForeignKeyAnalysis(err, entity, businessResult);
        }
    }
}

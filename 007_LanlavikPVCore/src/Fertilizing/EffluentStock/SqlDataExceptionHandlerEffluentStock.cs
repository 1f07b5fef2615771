using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>
    /// Class handling the code Sql received from EffluentStock dal methods.
    /// </summary>
    public class SqlDataExceptionHandlerEffluentStock : SqlDataExceptionHandler<Common.Fertilizing.EffluentStock.EffluentStock>
    {
        /// <summary>
        /// Foreign key analysis.
        /// </summary>
        /// <remarks>FK_EffluentStock_Fertilizer_FertilizerId : Analyse la colonne concernées par la violation et alimente businessResult avec le message d'erreur approprié</remarks>
        /// <remarks>FK_EffluentStock_Farm_FarmId : Analyse la colonne concernées par la violation et alimente businessResult avec le message d'erreur approprié</remarks>
        /// <remarks>FK_EffluentStock_HarvestYear_HarvestYearId : Analyse la colonne concernées par la violation et alimente businessResult avec le message d'erreur approprié</remarks>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Fertilizing.EffluentStock.EffluentStock entity, BusinessResult businessResult)
        {
            // The constraint names are compared one by one, not exclusively. A constraint matching
            // none of them adds nothing.
            if (err.ConstraintName == Common.DatabaseConstraint.EffluentStock.FK_EffluentStock_Fertilizer_FertilizerId)
            {
                if (entity != null)
                {
                    // With an entity, the violation is attached to that entity. Without one (for
                    // example, bulk DAL calls), it goes to the global list so the message is not
                    // lost.
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.EffluentStock.Message.EffluentStockFKFertilizer");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.EffluentStock.Message.EffluentStockFKFertilizer");
                }
            }

            // A missing farm referenced by the stock.
            if (err.ConstraintName == Common.DatabaseConstraint.EffluentStock.FK_EffluentStock_Farm_FarmId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.EffluentStock.Message.EffluentStockFKFarm");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.EffluentStock.Message.EffluentStockFKFarm");
                }
            }

            // A missing harvest year referenced by the stock.
            if (err.ConstraintName == Common.DatabaseConstraint.EffluentStock.FK_EffluentStock_HarvestYear_HarvestYearId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.EffluentStock.Message.EffluentStockFKHarvestYear");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Fertilizing.EffluentStock.Message.EffluentStockFKHarvestYear");
                }
            }

        }
    }
}

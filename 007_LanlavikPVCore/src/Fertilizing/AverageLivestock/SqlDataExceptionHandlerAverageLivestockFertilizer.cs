/*
 * Turns a foreign-key error on the link between an average livestock record and a fertilizer into
 * a localized Error-level violation. Only the fertilizer constraint is recognised. The violation
 * goes on the given entity, or on the result as a whole when the entity is null.
 * AverageLivestockRuleService uses this handler when its fertilizer existence query fails.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
	public class SqlDataExceptionHandlerAverageLivestockFertilizer : SqlDataExceptionHandler<Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestockFertilizer>
	{
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, AverageLivestockFertilizer entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DatabaseConstraint.AverageLivestock_Fertilizer.FK_AverageLivestock_Fertilizer_Fertilizer_FertilizerId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.Message.AverageLivestockFertilizerFKFertilizer");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.Message.AverageLivestockFertilizerFKFertilizer");
                }
            }
        }
	}
}

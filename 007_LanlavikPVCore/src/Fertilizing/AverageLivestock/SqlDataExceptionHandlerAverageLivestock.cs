/*
 * Turns foreign-key errors raised by the database for an average livestock record into localized
 * business violations. ForeignKeyAnalysis compares the failing constraint name with three
 * AverageLivestock foreign keys: animal category, farm and harvest year. On a match it adds an
 * Error-level FKViolation with that key's message. The violation goes onto the entity when one is
 * given, and onto the result's top-level violations otherwise; any other constraint name adds
 * nothing here.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
	public class SqlDataExceptionHandlerAverageLivestock : SqlDataExceptionHandler<Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock>
	{
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock entity, BusinessResult businessResult)
		{
			if (err.ConstraintName == DatabaseConstraint.AverageLivestock.FK_AverageLivestock_AnimalCategory_AnimalCategoryId)
			{
				// With a null entity, the same message goes into the result's top-level
				// violations.
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.Message.AverageLivestockFKAnimalCategory");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.Message.AverageLivestockFKAnimalCategory");
				}
			}

			if (err.ConstraintName == DatabaseConstraint.AverageLivestock.FK_AverageLivestock_Farm_FarmId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.Message.AverageLivestockFKFarm");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.Message.AverageLivestockFKFarm");
				}
			}

			if (err.ConstraintName == DatabaseConstraint.AverageLivestock.FK_AverageLivestock_HarvestYear_HarvestYearId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.%Activity%.Message.AverageLivestockFKHarvestYear");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.%Activity%.Message.AverageLivestockFKHarvestYear");
				}
			}
		}
	}
}

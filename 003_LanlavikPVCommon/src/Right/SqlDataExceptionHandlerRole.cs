/*
 * Turns a SQL foreign-key violation raised while saving a Role into a critical business violation
 * carrying a message key, chosen by comparing the constraint name against known UserRole and
 * UserRole_Third constraints. Each violation is attached to the entity's entry in the business
 * result, or to the result as a whole when no entity is given.
 */
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.Right
{
	public class SqlDataExceptionHandlerRole : SqlDataExceptionHandler<Role>
	{
		/// <summary>
		/// Constraint names that match none of the checks add nothing, leaving the result
		/// unchanged.
		/// </summary>
		public override void ForeignKeyAnalysis(Lanlavik.Data.SqlClient.SqlBusinessViolation err, Role entity, Lanlavik.Data.BusinessResult businessResult)
		{
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.UserRole.FK_UserRole_Domain_DomainId)
			{
				// A known entity gets the violation under its own entry; a null entity sends it to
				// the result-wide list instead.
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.CRITICAL, "Core.Right.Message.UserRoleDalFKDomain");
				}
				else
				{
					businessResult.Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.CRITICAL, "Core.Right.Message.UserRoleDalFKDomain");
				}
			}
			// Both UserRole_Third constraints below report the same message key.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.UserRole_Third.FK_UserRole_Third_Third_ThirdId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.CRITICAL, "Core.Right.Message.UserRoleThirdDalFKThird");
				}
				else
				{
					businessResult.Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.CRITICAL, "Core.Right.Message.UserRoleThirdDalFKThird");
				}
			}
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.UserRole_Third.FK_UserRole_Third_UserRole_UserRoleId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.CRITICAL, "Core.Right.Message.UserRoleThirdDalFKThird");
				}
				else
				{
					businessResult.Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.CRITICAL, "Core.Right.Message.UserRoleThirdDalFKThird");
				}
			}
		}
	}
}

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Third.CompanyLabor;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    using CompanyLabor = Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor;

	/// <summary>
	/// SQL Exception analyzer for CompanyLabor
	/// </summary>
	public class SqlDataExceptionHandlerCompanyLabor : SqlDataExceptionHandlerThird<CompanyLabor>
    {

		/// <summary>
		/// Analyzes the fk violation.
		/// </summary>
		/// <param name="err">The SqlBusinessViolation.</param>
		/// <param name="entity">The CompanyLabor.</param>
		/// <param name="businessResult">The business result.</param>
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, CompanyLabor entity, BusinessResult businessResult)
		{
		    // The base analysis runs first, so the violations it adds come before the
		    // company-specific one added here.
		    base.ForeignKeyAnalysis(err, entity, businessResult);

			//Foreign key violation on CompanyId <=> conflict with du Company
			if (err.ConstraintName == Common.DatabaseConstraint.CompanyLabor.FK_CompanyLabor_Company_CompanyId)
            {
                // With no entity, the violation is put on the result itself, so the message is
                // still returned even though it cannot be tied to a field.
                if (entity != null)
                    businessResult.EntitiesRef[entity].PropertiesRef["Description"].EntityChildRef[entity.Description].PropertiesRef["CompanyId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Blocking, "Core.Third.CompanyLabor.Message.CompanyLaborDalFKCompany");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Blocking, "Core.Third.CompanyLabor.Message.CompanyLaborDalFKCompany");
            }
        }
    }
}

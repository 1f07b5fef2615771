using Lanlavik.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Supply.Phyto;

namespace Lanlavik.PV.Core.Supply.Phyto
{
	/// <summary>
	/// Catches SQL Exceptions when saving Phyto and update BusinessResult.
	/// </summary>
	public class SqlDataExceptionHandlerPhyto : Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<Lanlavik.PV.Common.Supply.Phyto.Phyto>
	{
		#region Foreign key analysis

		/// <summary>
		/// Analyses SQL errors and add correct messageId to business result.
		/// </summary>
		/// <param name="err">The SQL Error.</param>
		/// <param name="entity">The Phyto entity.</param>
		/// <param name="businessResult">The business result.</param>
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Supply.Phyto.Phyto entity, BusinessResult businessResult)
		{
			// Only the domain and supply foreign keys are mapped here; any other constraint name
			// falls through and adds no violation.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Phyto.FK_Phyto_Domain_DomainId)
			{
				// With no entity to attach to, the message goes on the result as a whole so it is
				// still reported.
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoFKDomain");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoFKDomain");
				}
			}
			else if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Phyto.FK_Phyto_Supply_PhytoId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoFKSupply");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoFKSupply");
				}
			}
		}
		#endregion
	}
}

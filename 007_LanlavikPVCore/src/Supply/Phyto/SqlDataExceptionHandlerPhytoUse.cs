/*
 * Maps foreign key violations raised while saving a phyto use to business violations, choosing a
 * localized message id by constraint name. The names are compared in turn, and a name that matches
 * none adds nothing. A non-null entity receives the violation either on the entity itself or on
 * the property holding the failing reference, so the caller can show it next to that field. A null
 * entity puts it on the result itself. Every branch uses the FK violation kind at Error level.
 */
using Lanlavik.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Supply.Phyto;

namespace Lanlavik.PV.Core.Supply.Phyto
{
	/// <summary>
	/// Catches SQL Exceptions when saving PhytoUse and update BusinessResult.
	/// </summary>
	public class SqlDataExceptionHandlerPhytoUse : Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<Lanlavik.PV.Common.Supply.Phyto.PhytoUse>
	{
		#region Foreign key analysis

		/// <summary>
		/// Analyses SQL errors and add correct messageId to business result.
		/// </summary>
		/// <param name="err">The SQL Error.</param>
		/// <param name="entity">The PhytoUse entity.</param>
		/// <param name="businessResult">The business result.</param>
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Supply.Phyto.PhytoUse entity, BusinessResult businessResult)
		{
			// The domain and phyto references are reported on the entity as a whole rather than on
			// one of its properties.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoUse.FK_PhytoUse_Domain_DomainId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKDomain");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKDomain");
				}
			}
			else if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoUse.FK_PhytoUse_Phyto_PhytoSupplyId)
			{
				if (entity != null)
				{
					// This branch uses the same entity-level placement as the domain case, with
					// the phyto message id.
					businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKPhyto");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKPhyto");
				}
			}
			else if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoUse.FK_PhytoUse_Crop_CropCropId)
			{
				// From here on each match is attached to the property holding the failing
				// reference; the crop constraint maps to PhytoUseSupportId.
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].PropertiesRef["PhytoUseSupportId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKCrop");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKCrop");
				}
			}
			else if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoUse.FK_PhytoUse_Target_TargetId)
			{
				if (entity != null)
				{
					// The target constraint is reported against PhytoUseTargetId.
					businessResult.EntitiesRef[entity].PropertiesRef["PhytoUseTargetId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKTarget");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKTarget");
				}
			}
			else if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoUse.FK_PhytoUse_Unit_DenominatorUnitId)
			{
				if (entity != null)
				{
					// The unit constraint is reported against the denominator unit property.
					businessResult.EntitiesRef[entity].PropertiesRef["DenominatorUnitId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKUnit");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKUnit");
				}
			}
			else if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoUse.FK_PhytoUse_ZNTKind_ZNTAquaKindId)
			{
				// The aqua and resident constraints share one message id, so only the property the
				// violation is attached to tells them apart: ZNTAquaKindId here and
				// ZNTResidentKindId below.
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].PropertiesRef["ZNTAquaKindId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKZNTKind");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKZNTKind");
				}
			}
			else if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoUse.FK_PhytoUse_ZNTKind_ZNTResidentKindId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].PropertiesRef["ZNTResidentKindId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKZNTKind");
				}
				else
				{
					// Without an entity the message lands on the result itself, so the aqua and
					// resident cases give identical violations here.
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKZNTKind");
				}
			}
			else if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.PhytoUse.FK_PhytoUse_TreatmentKind_TreatmentKindId)
			{
				if (entity != null)
				{
					// The treatment kind constraint is the last name checked and is reported
					// against TreatmentKindId.
					businessResult.EntitiesRef[entity].PropertiesRef["TreatmentKindId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKTreatmentKind");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Phyto.Message.PhytoUseFKTreatmentKind");
				}
			}
		}
		#endregion
	}
}

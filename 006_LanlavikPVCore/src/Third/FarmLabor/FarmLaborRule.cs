/*
 * Required-field validation and default initialization for farm labors. CheckRequiredFields starts
 * with the base name check and then adds violations for the labor kind, the farm group and the
 * email into the result passed in. InitializeDefaultValues fills in a new labor's description,
 * rights flag, visibility and optional country.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.FarmLabor;
using System;
namespace Lanlavik.PV.Core.Third.FarmLabor
{
	public class FarmLaborRule : ThirdRule
	{
		public void CheckRequiredFields(Lanlavik.PV.Common.Third.FarmLabor.FarmLabor farmLabor, FarmGroupResourceKind farmGroupResourceKind, BusinessResult businessResult)
		{
			base.CheckNameRequired<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor>(farmLabor, "Core.Third.FarmLabor.Message", businessResult);
			if (farmLabor.Description.FarmLaborKind == FarmLaborKinds.NotSpecified)
			{
				businessResult.EntitiesRef[farmLabor].PropertiesRef["Description"].EntityChildRef[farmLabor.Description].PropertiesRef["FarmLaborKind"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.FarmLabor.Message.FarmLaborKindRequired");
			}
			if (GuidHelper.IsNullOrEmpty(farmLabor.Description.FarmGroupId))
			{
				// The message key is built from the enum value's name, so a value named X gives
				// "Core.Third.FarmLabor.Message.FarmLaborXRequired".
				string text = "Core.Third.FarmLabor.Message.FarmLabor" + farmGroupResourceKind.ToString() + "Required";
				businessResult.EntitiesRef[farmLabor].PropertiesRef["Description"].EntityChildRef[farmLabor.Description].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, text);
			}
			// An email is required only when a user is attached to the labor.
			if (farmLabor.AttachedUser != null && farmLabor.ThirdDescription.Email.IsNullOrEmpty<char>())
			{
				businessResult.EntitiesRef[farmLabor].PropertiesRef["ThirdDescription"].EntityChildRef[farmLabor.ThirdDescription].PropertiesRef["Email"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.FarmLabor.Message.FarmLaborEmailRequired");
			}
		}
		public static void InitializeDefaultValues(Lanlavik.PV.Common.Third.FarmLabor.FarmLabor newFarmLabor, Guid farmGroupId, FarmLaborKinds farmLaborKind, string countryCode = null)
		{
			ParameterHelper.CheckNullParameter(newFarmLabor, "newFarmLabor");
			// Guid.Empty leaves the existing FarmGroupId unchanged.
			if (farmGroupId != Guid.Empty)
			{
				newFarmLabor.Description.FarmGroupId = farmGroupId;
			}
			// NotSpecified is never stored here; it falls back to Adviser, so a labor initialized
			// this way passes the kind check in CheckRequiredFields.
			if (farmLaborKind != FarmLaborKinds.NotSpecified)
			{
				newFarmLabor.Description.FarmLaborKind = farmLaborKind;
			}
			else
			{
				newFarmLabor.Description.FarmLaborKind = FarmLaborKinds.Adviser;
			}
			newFarmLabor.ThirdDescription.HasAllFarmGroupRights = 1;
			newFarmLabor.Description.IsVisible = 1;
			// A null or empty countryCode leaves the postal country unchanged.
			if (!string.IsNullOrEmpty(countryCode))
			{
				newFarmLabor.ThirdDescription.PostalAddress.CountryCodeISO = countryCode;
			}
		}
	}
}

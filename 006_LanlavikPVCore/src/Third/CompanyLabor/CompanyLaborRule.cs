/*
 * Applies validation, defaulting and user-detachment rules to company labor records, building on
 * ThirdRule. Validation writes into a BusinessResult given by the caller instead of returning a
 * new one, so several checks can gather into one result. Filtering changes the labors of the given
 * collection in place and returns that same collection.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    /// <summary>
    /// Rules of company labor
    /// </summary>
    public class CompanyLaborRule : ThirdRule
    {
        /// <summary>
        /// Check the required field of CompanyLabor
        /// </summary>
        /// <param name="companyLabor">CompanyLabor</param>
        /// <param name="businessResult">BusinessResult</param>
        public void CheckRequiredFields(Common.Third.CompanyLabor.CompanyLabor companyLabor, BusinessResult businessResult)
        {
            // Delegates the name check to the inherited ThirdRule helper with the company labor
            // message key prefix, passing the caller's businessResult so that all checks gather in
            // one result.
            CheckNameRequired(companyLabor, "Core.Third.CompanyLabor.Message", businessResult);

            if (GuidHelper.IsNullOrEmpty(companyLabor.Description.CompanyId))
            {
                // The violation is recorded on CompanyId inside the nested Description entry of
                // this labor, not on the labor itself.
                businessResult.EntitiesRef[companyLabor].PropertiesRef["Description"].EntityChildRef[companyLabor.Description].PropertiesRef["CompanyId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error,
                    "Core.Third.CompanyLabor.Message.CompanyIdRequired");
            }

            // An email is demanded only when a user is attached; a labor with no attached user
            // passes this check with an empty email.
            if (companyLabor.AttachedUser != null && String.IsNullOrEmpty(companyLabor.ThirdDescription.Email))
            {
                businessResult.AddError(() => companyLabor.ThirdDescription.Email, BusinessErrorKindsPV.FieldRef.Required,
                                        "Core.Third.CompanyLabor.Message.CompanyLaborEmailRequired");
            }
        }

        /// <summary>
        /// Initialize dafault values of company labor
        /// </summary>
        /// <param name="newCompanyLabor">CompanyLabor</param>
        /// <param name="companyId">CompanyId</param>
        /// <param name="businessResult">BusinessResult</param>
        public void InitializeDefaultValues(Common.Third.CompanyLabor.CompanyLabor newCompanyLabor, Guid companyId, BusinessResult businessResult)
        {
            // Description must already exist on the new labor, because no object is created here;
            // businessResult is not used by this method.
            newCompanyLabor.Description.CompanyId = companyId;
            newCompanyLabor.Description.IsVisible = 1;
        }

        /// <summary>GetFilteredCompanyLaborUsers</summary>
        /// <param name="companyLabors">companyLabors</param>
        /// <param name="companyLaborUserIds">companyLaborUserIds</param>
        public CompanyLaborCollection GetFilteredCompanyLaborUsers(CompanyLaborCollection companyLabors,
            List<Guid> companyLaborUserIds)
        {
            ParameterHelper.CheckNullParameter(companyLabors, "companyLabors");

            // A null or empty id list leaves every labor unchanged, instead of detaching the users
            // of all of them.
            if (companyLaborUserIds != null && companyLaborUserIds.Count > 0)
            {
                foreach (var companyLabor in companyLabors)
                {
                    // The ids are compared with each labor's own Id. A labor not in the list loses
                    // its attached user, gets an empty rights collection and a null UserId, and
                    // has HasAllFarmGroupRights set to 1.
                    if (!companyLaborUserIds.Contains(companyLabor.Id))
                    {
                        companyLabor.AttachedUser = null;
                        companyLabor.FarmGroupRights = new ThirdFarmGroupRightCollection();
                        companyLabor.ThirdDescription.UserId = null;
                        companyLabor.ThirdDescription.HasAllFarmGroupRights = 1;
                    }
                }
            }

            // The same collection instance is returned, already changed, so the caller's original
            // collection holds the changes too.
            return companyLabors;
        }
    }
}

/*
 * Sets up and checks claim entities. InitializeDefaultValues gives a non-null claim a new Id, an
 * empty Name and IsVisible 1. CheckRequiredFields returns a fresh result with a Required error
 * while Name is null, empty or whitespace, so a just-initialized claim fails until it is named.
 */
using System;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Claim;


namespace Lanlavik.PV.Core.List.Claim
{
    public static class ClaimRule
    {
        #region InitializeDefaultValues(claim)
        public static void InitializeDefaultValues(Common.List.Claim.Claim claim)
        {
            // A null claim is skipped without any error.
            if (claim != null)
            {
                claim.Id = Guid.NewGuid();
                claim.Name = "";
                claim.IsVisible = 1;
            }
        }
        #endregion

        #region CheckRequiredFields(claim)
        public static Data.BusinessResult CheckRequiredFields(Common.List.Claim.Claim claim)
        {
            ParameterHelper.CheckNullParameter(claim, "claim");

            Data.BusinessResult businessResult = new Data.BusinessResult();

            if (String.IsNullOrWhiteSpace(claim.Name))
            {
                businessResult.AddError<String>(() => claim.Name, Data.BusinessErrorKinds.FieldRef.Required, "Core.List.Claim.Message.ClaimNameRequired");
            }

            return businessResult;
        }
        #endregion       
    }
}

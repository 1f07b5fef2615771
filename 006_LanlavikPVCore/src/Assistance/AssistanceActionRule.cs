using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.PV.Common.UserDirectory;

namespace Lanlavik.PV.Core.Assistance
{
    /// <summary>
    /// The AssistanceActionRule class methods can :
    /// <para>
    ///     - check whether current data respect business rules 
    /// </para>
    /// <para>
    ///     - format and return some data.
    /// </para>
    /// </summary>
    public static class AssistanceActionRule
    {
        #region Check data

        /// <summary>
        /// Checks that the data used in the RenameUser method complies with the business rules.
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        public static BusinessResult CheckUserData(RenameUser data)
        {
            BusinessResult messages = new BusinessResult();

            #region Validation sur les donnees obligatoire
            if (data.NewUserFirstName.IsNullOrEmpty())
            {
                messages.AddError(() => data.NewUserFirstName, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.FirstNameRequired");
            }

            if (data.NewUserLastName.IsNullOrEmpty())
            {
                messages.AddError(() => data.NewUserLastName, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.LastNameRequired");
            }

            // si des champs obligatoires sont manquants, alors on ne fait pas les autres validations 
            if (messages.HasViolations())
            {
                return messages;
            }
            #endregion

            // Login consistency is checked against NewLogin as supplied in data, not recomputed
            // from the new names here.
            PVUserDirectoryRule pvUserDirectoryRule = new PVUserDirectoryRule();

            pvUserDirectoryRule.CheckUserLogOnConsistency(data.NewLogin, messages);

            return messages;
        }

        /// <summary>
        /// Checks that the data used in the RenameFarmGroup method complies with the business rules.
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        public static BusinessResult CheckFarmGroupData(RenameFarmGroup data)
        {
            BusinessResult messages = new BusinessResult();

            #region Validation sur les donnees obligatoire
            // Only presence is checked; whether the farm group exists is not tested here.
            if (data.CurrentFarmGroupId.IsNullOrEmpty())
            {
                messages.AddError(() => data.CurrentFarmGroupId, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.FarmGroupRequired");
            }

            if (data.NewFarmGroupName.IsNullOrEmpty())
            {
                messages.AddError(() => data.NewFarmGroupName, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.FarmGroupNameRequired");
            }
            #endregion

            return messages;
        }

        /// <summary>
        /// Checks that the data used in the UpdateThreshold method complies with the business rules.
        /// </summary>
        /// <param name="needPassword">Control of the need for a password.</param>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        public static BusinessResult CheckThresholdData(UpdateThreshold data, bool needPassword)
        {
            var messages = new BusinessResult();

            if (needPassword)
            {
                // Assigned rather than merged; this is only safe because messages is still empty
                // at this point, so the password result must come first.
                messages = CheckPassword(data);
            }

            // Required fields and consistency are both merged without an early return, so one
            // missing value can produce both a required error and no consistency error for the
            // same field.
            messages.Merge(CheckThresholdDataRequiredFields(data));

            messages.Merge(CheckThresholdDataConsistency(data));

            return messages;
        }

        #region Password Check

        /// <summary>
        /// Checks that the data used in the UpdateActionThreshold method complies with the business rules.
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        internal static BusinessResult CheckPassword(UpdateActionThreshold data)
        {
            BusinessResult messages = new BusinessResult();

            #region Validation sur les données obligatoire
            if (data.Password.IsNullOrEmpty())
            {
                // The error is attached to ReadablePassword although Password is the value tested,
                // so the message points at the field the user fills in.
                messages.AddError(() => data.ReadablePassword, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.PasswordRequired");
            }
            #endregion

            return messages;
        }

        /// <summary>
        /// Checks that the data used in the UpdateThreshold method complies with the business rules.
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        internal static BusinessResult CheckPassword(UpdateThreshold data)
        {
            BusinessResult messages = new BusinessResult();

            if (data.Password.IsNullOrEmpty())
            {
                messages.AddError(() => data.ReadablePassword, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.PasswordRequired");
            }

            return messages;
        }
        #endregion

        /// <summary>
        /// Checks that the data used in the UpdateThreshold method complies with the business rules of the required fields
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        internal static BusinessResult CheckThresholdDataRequiredFields(UpdateThreshold data)
        {
            BusinessResult messages = new BusinessResult();

            #region Validation sur les donnees obligatoire
            // Both fields are required whether or not a password is needed.
            if (!data.ThresholdConcept.HasValue)
            {
                messages.AddError(() => data.ThresholdConcept, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.ThresholdConceptRequired");
            }

            if (!data.NewDomainThreshold.HasValue)
            {
                messages.AddError(() => data.NewDomainThreshold, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.DomainThresholdRequired");
            }
            #endregion

            return messages;
        }

        /// <summary>
        /// Checks that the data used in the UpdateThreshold method complies with the business rules about the database consistency
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        internal static BusinessResult CheckThresholdDataConsistency(UpdateThreshold data)
        {
            BusinessResult messages = new BusinessResult();

            // With no current threshold there is nothing to compare against, and any new value
            // passes.
            if (data.LanlavikThreshold != null)
            {
                #region Check Domaine
                if (data.NewDomainThreshold != null)
                {
                    // The new domain threshold may equal the current one but never go below it.
                    if (data.NewDomainThreshold.Value < data.LanlavikThreshold.Value)
                    {
                        messages.AddError(() => data.NewDomainThreshold, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Assistance.Message.DomainThresholdConcistency");
                    }
                }
                #endregion
            }

            return messages;
        }

        /// <summary>
        /// Checks that the data used in the UpdateActionThreshold method complies with the business rules.
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        public static BusinessResult CheckActionThresholdData(UpdateActionThreshold data)
        {
            // The password is always required here, unlike CheckThresholdData where it depends on
            // needPassword.
            var messages = CheckPassword(data);

            messages.Merge(CheckActionThresholdDataRequiredFields(data));

            messages.Merge(CheckActionThresholdDataConsistency(data));

            // Runs last so its warning follows any errors in the merged result.
            messages.Merge(CheckPlotAndProdFactCount(data));

            return messages;
        }

        /// <summary>
        /// Checks that the data used in the UpdateActionThreshold method complies with the business rules of the required fields
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        internal static BusinessResult CheckActionThresholdDataRequiredFields(UpdateActionThreshold data)
        {
            BusinessResult messages = new BusinessResult();

            #region Validation sur les donnees obligatoire
            if (!data.NewDomainPlotCount.HasValue)
            {
                messages.AddError(() => data.NewDomainPlotCount, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.PlotCountRequired");
            }

            if (!data.NewDomainProdFactCount.HasValue)
            {
                messages.AddError(() => data.NewDomainProdFactCount, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.ProdFactCountRequired");
            }

            // All three new limits are required, even when only one of them is being raised.
            if (!data.NewDomainTotalSize.HasValue)
            {
                messages.AddError(() => data.NewDomainTotalSize, BusinessErrorKindsPV.FieldRef.Required, "Core.Assistance.Message.TotalSizeRequired");
            }

            #endregion

            return messages;
        }

        /// <summary>
        /// Checks that the data used in the UpdateActionThreshold method complies with the business rules about the database consistency
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        internal static BusinessResult CheckActionThresholdDataConsistency(UpdateActionThreshold data)
        {
            BusinessResult messages = new BusinessResult();

            #region Validation sur les donnees obligatoire

            // Each limit is compared only when both its current and new values are present;
            // missing new values are already reported by the required field check.
            if (data.LanlavikPlotCount != null)
            {
                #region Check Domaine
                if (data.NewDomainPlotCount != null)
                {
                    // Lowering a limit below its current value is rejected; equal values pass. The
                    // same rule applies to prod fact count and total size below.
                    if (data.NewDomainPlotCount.Value < data.LanlavikPlotCount.Value)
                    {
                        messages.AddError(() => data.NewDomainPlotCount, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Assistance.Message.DomainPlotCountConcistency");
                    }
                }
                #endregion
            }

            if (data.LanlavikProdFactCount != null)
            {
                #region Check Domaine
                if (data.NewDomainProdFactCount != null)
                {
                    if (data.NewDomainProdFactCount.Value < data.LanlavikProdFactCount.Value)
                    {
                        messages.AddError(() => data.NewDomainProdFactCount, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Assistance.Message.DomainProdFactCountConcistency");
                    }
                }
                #endregion
            }

            if (data.LanlavikTotalSize != null)
            {
                #region Check Domaine
                if (data.NewDomainTotalSize != null)
                {
                    if (data.NewDomainTotalSize.Value < data.LanlavikTotalSize.Value)
                    {
                        messages.AddError(() => data.NewDomainTotalSize, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Assistance.Message.DomainTotalSizeConcistency");
                    }
                }
                #endregion
            }
            #endregion

            return messages;
        }

        /// <summary>
        /// Warns when the PlotCount or the ProdFactCount is increased.
        /// </summary>
        /// <param name="data">The data with which to check compliance with business rules.</param>
        /// <returns>List of messages if any, otherwise is empty.</returns>
        internal static BusinessResult CheckPlotAndProdFactCount(UpdateActionThreshold data)
        {
            BusinessResult messages = new BusinessResult();

            if (data.LanlavikPlotCount != null)
            {
                if (data.NewDomainPlotCount != null)
                {
                    // Warns when the plot count rises, or when the prod fact count rises and both
                    // of its values are present. The prod fact test sits inside the plot count
                    // checks, so it is skipped whenever either plot count value is null.
                    if (data.NewDomainPlotCount.Value > data.LanlavikPlotCount.Value || (data.NewDomainProdFactCount.HasValue && data.LanlavikProdFactCount.HasValue && data.NewDomainProdFactCount.Value > data.LanlavikProdFactCount.Value))
                    {
                        // A warning, not an error, so it does not stop the update the way the
                        // consistency errors do.
                        messages.AddWarning(() => data, BusinessErrorKinds.Message.MessageVoid, "Core.Assistance.Message.PlotOrProdFactCountWarning");
                    }
                }
            }
            return messages;
        }

        #endregion

        #region Login

        /// <summary>
        /// Returns the login
        /// </summary>
        /// <param name="data">Contains the first and last name of the person.</param>
        /// <returns>The expected login.</returns>
        public static string GetLogin(RenameUser data)
        {
            // Both names are required; if either is null or empty the result is an empty string
            // rather than a partial login.
            if (data.NewUserFirstName.IsNotNullOrEmpty() && data.NewUserLastName.IsNotNullOrEmpty())
            {
                // Only plain spaces are removed, so tabs, hyphens and accents stay in the login.
                // Lowercasing uses the current culture, so the same name can give different logins
                // under different cultures: "Anne Marie" and "Du Pont" give "annemarie.dupont".
                return data.NewUserFirstName.Replace(" ", "").ToLower(System.Globalization.CultureInfo.CurrentCulture) + "." + data.NewUserLastName.Replace(" ", "").ToLower(System.Globalization.CultureInfo.CurrentCulture);
            }

            return string.Empty;
        }
        #endregion

        #region Action Value / Variation

        /// <summary>
        /// Returns the variation in percentage of a current value in relation to an initial value
        /// </summary>
        /// <returns>The value of the percentage of variation rounded.</returns>
        public static int GetPercentageIncrease(UpdateThreshold data)
        {
            // Returns 0 when either value is missing or either value is 0; the zero tests keep
            // both branches from dividing by zero.
            if (data.LanlavikThreshold.HasValue && data.NewDomainThreshold.HasValue && data.NewDomainThreshold.Value != 0 && data.LanlavikThreshold.Value != 0)
            {
                if (data.NewDomainThreshold.Value >= data.LanlavikThreshold.Value)
                {
                    // Increase relative to the current value, truncated toward zero by the int
                    // cast: 150 over 100 gives (1.5 - 1) * 100 = 50, and 333 over 100 gives 233.
                    return (int)((((decimal) data.NewDomainThreshold.Value / (decimal) data.LanlavikThreshold.Value) - 1) * 100);
                }
                else
                {
                    // A decrease is measured against the new, smaller value rather than the
                    // current one, so halving gives -100, not -50: 100 down to 50 is (2 - 1) *
                    // -100 = -100, and 100 down to 80 is (1.25 - 1) * -100 = -25.
                    return (int)((((decimal) data.LanlavikThreshold.Value / (decimal) data.NewDomainThreshold.Value) - 1) * -100);
                }
            }

            return 0;
        }
        #endregion
    }
}

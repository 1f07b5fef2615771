using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Rights;
using System;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Rule about CaO fertilizing
    /// </summary>
    public static class CaOFertilizingRule
    {
        /// <summary>
        /// CEC threshold for the maintenance message: below 6.5 advises "2", at or above it "3-4".
        /// </summary>
        private static readonly decimal _maintenanceCECBounds = (decimal)6.5;

        /// <summary>
        /// Get resulting information message
        /// </summary>
        /// <param name="fertiPlotDescription">fertiPlotDescription fertiPlotDescription to tranform</param>
        /// <param name="isNBeetSystem">true if plot is N Beet, false otherwise</param>
        /// <param name="isNextNBeetSystem">true if plot it Next N Beet, false otherwise</param>
        /// <param name="isPostNextNBeetSystem">true if plot is PostNext N Beet, false otherwise</param>
        /// <returns>resulting CaO information message</returns>
        public static string GetInformationMessage(
            FertiPlotDescription fertiPlotDescription,
            bool isNBeetSystem,
            bool isNextNBeetSystem,
            bool isPostNextNBeetSystem)
        {
            string modalInformation = GetInformationMessageByLimingKind(
                fertiPlotDescription,
                isNBeetSystem,
                isNextNBeetSystem,
                isPostNextNBeetSystem);

            // The not-enough-data case is detected by comparing the localized text, so the
            // dose-before-intake note is left off only while both lookups return the same string.
            // This also covers maintenance without a CEC, which returns that same text.
            if (modalInformation.Equals(ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaOInfoNotEnoughData")))
            {
                return modalInformation;
            }

            // Example: a maintenance message gets a blank line and then the inclusive-dose note
            // appended.
            return string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                "{0}\n\n{1}",
                modalInformation,
                ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ModalInfoCaOInclDoseBeforeIntake"));
        }

        private static string GetInformationMessageByLimingKind(
            FertiPlotDescription fertiPlotDescription,
            bool isNBeetSystem,
            bool isNextNBeetSystem,
            bool isPostNextNBeetSystem)
        {
            string modalInformation = string.Empty;
            // With no liming kind, or a kind not listed below, the message stays empty and the
            // caller still appends the dose note.
            if (fertiPlotDescription.FertiPlotCaOResult.LimingKind != null)
            {
                switch (fertiPlotDescription.FertiPlotCaOResult.LimingKind)
                {
                    case LimingKind.Impasse:
                        modalInformation = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaOImpasse");
                        break;
                    case LimingKind.Drainage:
                        modalInformation = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaODrainage");
                        break;
                    case LimingKind.NotEnoughData:
                        modalInformation = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaOInfoNotEnoughData");
                        break;
                    case LimingKind.Correction:
                        modalInformation = GetCorrectionMessage(isNBeetSystem, isNextNBeetSystem, isPostNextNBeetSystem);
                        break;
                    case LimingKind.Maintenance:
                        modalInformation = GetMaintenanceMessage(fertiPlotDescription.CEC);
                        break;
                }
            }

            return modalInformation;
        }

        /// <summary>
        /// Get information message about Correction liming kind
        /// </summary>
        /// <param name="isNBeetSystem">true if plot system is N Beet, false otherwise</param>
        /// <param name="isNextNBeetSystem">true if plot system is Next N Beet, false otherwise</param>
        /// <param name="isPostNextNBeetSystem">true if plot system is Post Next N Beet, false otherwise</param>
        /// <returns>information message about Correction liming kind</returns>
        private static string GetCorrectionMessage(bool isNBeetSystem, bool isNextNBeetSystem, bool isPostNextNBeetSystem)
        {
            // N Beet takes precedence; the other two flags are ignored then.
            if (isNBeetSystem)
            {
                return ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaOCorrectionNBeet");
            }
            else
            {
                string message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaOCorrection");
                if (isNextNBeetSystem || isPostNextNBeetSystem)
                {
                    // Next and PostNext N Beet share the same complement line.
                    message += "\n" + ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaOCorrectionComplement");
                }

                return message;
            }
        }

        /// <summary>
        /// Get information message about Maintenance liming kind
        /// </summary>
        /// <param name="cec">plot cec value</param>
        /// <returns>information message about Maintenance liming kind</returns>
        private static string GetMaintenanceMessage(decimal? cec)
        {
            if (!cec.HasValue)
            {
                return ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaOInfoNotEnoughData");
            }
            else
            {
                // Example: CEC 6.4 gives "2", CEC 6.5 gives "3-4".
                if (cec.Value < _maintenanceCECBounds)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaOMaintenance", "2");
                }
                else
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CaOMaintenance", "3-4");
                }
            }
        }

        /// <summary>
        /// Calc needs based on input fertiPlotCaOResult and inclusiveDoseBeforeIntakeCropRightType
        /// </summary>
        /// <param name="fertiPlotCaOResult">fertiplot CaO result</param>
        /// <param name="inclusiveDoseBeforeIntakeCropRightType">inclusive dose beforr intake crop right type</param>
        /// <returns>incremented needs value</returns>
        public static decimal CalcNeeds(FertiPlotCaOResult fertiPlotCaOResult, RightType inclusiveDoseBeforeIntakeCropRightType)
        {
            decimal additionalNeeds = 0;
            // The formula's own dose before intake wins; the inclusive dose is used only when that
            // one is absent or the formula is not CaO, and only if the right is granted. The two
            // are never added together.
            if (fertiPlotCaOResult.DoseBeforeIntake.HasValue
                && fertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
            {
                additionalNeeds += fertiPlotCaOResult.DoseBeforeIntake.Value;
            }
            else if (fertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop.HasValue
                && inclusiveDoseBeforeIntakeCropRightType == RightType.Yes)
            {
                additionalNeeds += fertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop.Value;
            }

            // Rounded to whole units; with neither dose applicable the result is 0.
            return Math.Round(Math.RoundKind.Normal, additionalNeeds, 0);
        }
    }
}

/*
 * Builds a localized information message for a phosphorus fertilizing result and computes
 * phosphorus intake from irrigation water. The message method turns three parts of the result into
 * resource strings: the crop requirement level, the years without intake, and the first set flag
 * in a chain of soil-content flags. It then inserts them into one template. Both methods are
 * static, keep no state and can be called in any order.
 */
namespace Lanlavik.PV.Core.Fertilizing
{
    using Lanlavik.PV.Common.Fertilizing;
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// The PFertilizingRule class.
    /// </summary>
    public static class PFertilizingRule
    {
        /// <summary>
        /// The GetEMCInformationMessage.
        /// </summary>
        /// <param name="fertiPlotPResult">FertiPlotPResult</param>
        /// <returns>EMCInformationMessage String</returns>
        public static string GetEMCInformationMessage(FertiPlotPResult fertiPlotPResult)
        {
            // Each part starts empty, so any value that matches no branch below adds an empty
            // string to the final template instead of failing.
            string cropRequirementMessage = string.Empty;
            string yearsWithoutP2O5IntakeMessage = string.Empty;
            string epxPermContentMessage = string.Empty;

            // Only the levels 1, 2 and 3 pick a message; any other value, like a missing one,
            // leaves this part empty.
            if (fertiPlotPResult.CropRequirement.HasValue)
            {
                if (fertiPlotPResult.CropRequirement.Value == 1)
                {
                    cropRequirementMessage =
                        ApplicationResources.Instance.GetString("Core.Fertilizing.Message.UndemandingCropMessage");
                }
                else if (fertiPlotPResult.CropRequirement.Value == 2)
                {
                    cropRequirementMessage =
                        ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ModeratelyDemandingCropMessage");
                }
                else if (fertiPlotPResult.CropRequirement.Value == 3)
                {
                    cropRequirementMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.VeryDemandingCropMessage");
                }
            }

            if (fertiPlotPResult.YearsWithoutP2O5Intake.HasValue)
            {
                // Values that match none of these tests, such as negatives or, if the type allows
                // it, a fraction like 0.5, leave this part empty.
                if (fertiPlotPResult.YearsWithoutP2O5Intake.Value == 0)
                {
                    yearsWithoutP2O5IntakeMessage =
                        ApplicationResources.Instance.GetString("Core.Fertilizing.Message.PreviousYearIntakeMessage");
                }
                else if (fertiPlotPResult.YearsWithoutP2O5Intake.Value == 1)
                {
                    // The rounded count is passed as format argument 0, so the resource template
                    // decides whether and where the number appears.
                    yearsWithoutP2O5IntakeMessage = string.Format(
                        CultureInfo.CurrentCulture,
                        ApplicationResources.Instance.GetString("Core.Fertilizing.Message.NoPreviousYearIntakeMessage"),
                        Math.Round(fertiPlotPResult.YearsWithoutP2O5Intake.Value));
                }
                else if (fertiPlotPResult.YearsWithoutP2O5Intake.Value > 1)
                {
                    yearsWithoutP2O5IntakeMessage = string.Format(
                        CultureInfo.CurrentCulture,
                        ApplicationResources.Instance.GetString("Core.Fertilizing.Message.NoPreviousYearsIntakeMessage"),
                        Math.Round(fertiPlotPResult.YearsWithoutP2O5Intake.Value));
                }
            }

            // The flags are tested in a fixed order and only the first one with a value chooses
            // the message, so if several flags are set, the later ones are ignored. Changing this
            // order changes which message wins. When no flag is set, this part stays empty.
            if (fertiPlotPResult.LessThanReinfTreshContentEMC.HasValue)
            {
                epxPermContentMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.LessThanReinfTreshContentEMCMessage");
            }
            else if (fertiPlotPResult.BetwReinfAndImpassMinus10EMC.HasValue)
            {
                epxPermContentMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.BetwReinfAndImpassMinus10EMCMessage");
            }
            else if (fertiPlotPResult.BetwImpassMinus10AndImpassEMC.HasValue)
            {
                epxPermContentMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.BetwImpassMinus10AndImpassEMCMessage");
            }
            else if (fertiPlotPResult.BetwImpassAndImpassAnd10EMC.HasValue)
            {
                epxPermContentMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.BetwImpassAndImpassAnd10EMCMessage");
            }
            else if (fertiPlotPResult.BetwImpassAnd10And2xImpassEMC.HasValue)
            {
                epxPermContentMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.BetwImpassAnd10And2xImpassEMCMessage");
            }
            else if (fertiPlotPResult.Betw2xImpassAnd3xImpassEMC.HasValue)
            {
                epxPermContentMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.Betw2xImpassAnd3xImpassEMCMessage");
            }
            else if (fertiPlotPResult.GreaterMaxSoilContentEMC.HasValue)
            {
                epxPermContentMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.GreaterMaxSoilContentEMCMessage");
            }
            else if (fertiPlotPResult.Greater3xImpassEMC.HasValue)
            {
                epxPermContentMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.Greater3xImpassEMCMessage");
            }
            else if (fertiPlotPResult.NullEMC.HasValue)
            {
                epxPermContentMessage = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.NullP2O5EMCMessage");
            }

            // The three parts fill format arguments 0, 1 and 2 in this order (crop, years, soil
            // content), so the template must use these positions.
            return string.Format(
                CultureInfo.CurrentCulture,
                ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.EMCInfo"),
                cropRequirementMessage,
                yearsWithoutP2O5IntakeMessage,
                epxPermContentMessage);
        }

        /// <summary>
        /// ComputeIrrigationIntakesP2O5.
        /// </summary>
        /// <param name="irrigationQuantity">irrigationQuantity.</param>
        /// <param name="irrigationConcentrationP2O5">irrigationConcentrationP2O5.</param>
        /// <returns>the Result</returns>
        public static decimal? ComputeIrrigationIntakesP2O5(decimal? irrigationQuantity, decimal? irrigationConcentrationP2O5)
        {
            // Nullable decimal arithmetic is lifted, so if either input is null the product is
            // null and the method returns null instead of throwing. For example, 1000 times 0.5
            // gives 500.
            decimal? p2O5KilogramPerHectareOld = irrigationQuantity * irrigationConcentrationP2O5;
            decimal divider = 229;
            // Continuing the example, 500 divided by 229 gives about 2.18. The divisor is a
            // nonzero constant, so this line cannot divide by zero. Very large inputs can still
            // overflow decimal in the multiplication above.
            return p2O5KilogramPerHectareOld / divider;
        }
    }
}

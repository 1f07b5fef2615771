/*
 * Gathers N-fertilization helpers: picking the weather-tab message for a method, testing
 * membership of a fixed department list, computing an irrigation intake value from quantity and
 * concentration, and deciding whether a plot's N balance start data must be re-initialised after a
 * crop change. The last one both returns a decision and mutates the FertiPlot description,
 * clearing absorbed-N inputs through ResetNAbsKindData.
 */
namespace Lanlavik.PV.Core.Fertilizing
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Fertilizing;

    public static class NFertilizingRule
    {
        public static string GetWeatherTabMessage(string methodCode)
        {
            // Exact string comparison selects the message: these four method codes get the "uses
            // weather data" resource text, and every other code, null included, gets the "no
            // weather data" text.
            if (methodCode == FertiMethodCode.MSW ||
                methodCode == FertiMethodCode.CAPSW ||
                methodCode == FertiMethodCode.PCN ||
                methodCode == FertiMethodCode.GBRET_FORFAITAIRE)
            {
                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.NMethodUseWeatherData");
            }
            else
            {
                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.NMethodNoUseWeatherData");
            }
        }

        public static bool IsOccitanieDprt(string dprtCode) 
        {
            // Department codes are matched as exact two-character strings, so "9" does not match
            // "09".
            var dprtsOccitanie = new HashSet<string>() {
                "09", // Ariège
                "12", // Aveyron
                "31", // Haute-Garonne
                "32", // Gers
                "46", // Lot
                "65", // Hautes-Pyrénées
                "81", // Tarn
                "82", // Tarn-et-Garonne
                "11", // Aude
                "30", // Gard
                "34", // Hérault
                "48", // Lozère
                "66" // Pyrénées-Orientales
            };
            return dprtsOccitanie.Contains(dprtCode);
        }

        public static decimal? ComputeIrrigationIntakesNO3(decimal? irrigationQuantity, decimal? irrigationConcentrationNO3)
        {
            // The product of quantity and concentration is divided by this fixed divisor. Lifted
            // decimal? arithmetic makes the result null if either input is null. Example: 100 ×
            // 44.3 = 4430, and 4430 / 443 = 10.
            decimal nitrogenMolarMass = 443;
            var intakesNO3 = irrigationQuantity * irrigationConcentrationNO3;
            return intakesNO3 / nitrogenMolarMass;
        }

        public static bool ShouldInitializeDefaultDataAndBalanceStartAbs(FertiPlot fertiPlot, string fertiCropCode)
        {
            // The new crop's group decides the branch, with canola tested first. The method
            // returns false, leaving the data untouched, only when the previous crop belongs to
            // the same winter group; every other case resets and returns true.
            if (FertiDataCode.WinterCanolaCodes.Contains(fertiCropCode))
            {
                if (FertiDataCode.WinterCanolaCodes.Contains(fertiPlot.FertiPlotDescription.OldCropCode))
                {
                    return false;
                }
                // Only the canola branch sets the development stage: the string value of MidWinter
                // is converted to an int with the invariant culture. Canola data then comes from
                // the tool, while the cereal and lin data kinds are cleared.
                fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId = Convert.ToInt32(EnumHelperPV.StringValueOf(FertiNBalanceStartDevelopmentLevel.MidWinter), System.Globalization.CultureInfo.InvariantCulture);
                fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind = FertiDataSourceKind.None;
                fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind = FertiDataSourceKind.None;
                fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind = FertiDataSourceKind.Tool;

                ResetNAbsKindData(fertiPlot);
                return true;
            }
            else if (FertiDataCode.WinterCerealCodes.Contains(fertiCropCode))
            {
                // Same pattern as canola, but cereals switch to entered data and the development
                // stage id is left as it was.
                if (FertiDataCode.WinterCerealCodes.Contains(fertiPlot.FertiPlotDescription.OldCropCode))
                {
                    return false;
                }
                fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind = FertiDataSourceKind.None;
                fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind = FertiDataSourceKind.None;
                fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind = FertiDataSourceKind.Entered;

                ResetNAbsKindData(fertiPlot);
                return true;
            }
            else if (FertiDataCode.WinterLinCodes.Contains(fertiCropCode))
            {
                if (FertiDataCode.WinterLinCodes.Contains(fertiPlot.FertiPlotDescription.OldCropCode))
                {
                    return false;
                }
                fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind = FertiDataSourceKind.None;
                fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind = FertiDataSourceKind.None;
                fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind = FertiDataSourceKind.Entered;

                ResetNAbsKindData(fertiPlot);
                return true;
            }
            else
            {
                // Crops outside the three winter groups always reset all three data kinds to None,
                // even when the previous crop is the same.
                fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind = FertiDataSourceKind.None;
                fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind = FertiDataSourceKind.None;
                fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind = FertiDataSourceKind.None;

                ResetNAbsKindData(fertiPlot);
                return true;
            }
        }

        /// <summary>
        /// Clears the cereal, canola and lin absorbed-N inputs, whatever the crop, so no stale
        /// value from another group survives the switch.
        /// </summary>
        private static void ResetNAbsKindData(FertiPlot fertiPlot)
        {
            fertiPlot.FertiPlotDescription.NAbsorbedCereals = null;
            fertiPlot.FertiPlotDescription.NumberOfTillersId = null;
            fertiPlot.FertiPlotDescription.NBalanceStartDensity = null;

            fertiPlot.FertiPlotDescription.NAbsorbedCanola = null;
            fertiPlot.FertiPlotDescription.CanolaFreshWeightBegWinter = null;
            fertiPlot.FertiPlotDescription.CanolaFreshWeightEndWinter = null;

            fertiPlot.FertiPlotDescription.NAbsorbedLin = null;
            fertiPlot.FertiPlotDescription.LinNBalanceStartDevelopmentId = null;
        }
    }
}

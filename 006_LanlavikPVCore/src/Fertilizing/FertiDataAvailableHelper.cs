using Lanlavik.PV.Common.Fertilizing;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Represents a class to check availability of some fertilizing datas
    /// </summary>
    public static class FertiDataAvailableHelper
    {
        /// <summary>
        /// Check if number of years of orga intakes is available
        /// </summary>
        /// <param name="fertiMethodCode">fertiMethod code</param>
        /// <returns>true if available, false otherwise</returns>
        public static bool IsNumberOfYearsOfOrgaIntakesAvailable(string fertiMethodCode)
        {
            // A null or empty method code makes every check in this class report unavailable,
            // except IsPreviousOrganicSupplyNumberAvailable, which passes it straight on.
            if (string.IsNullOrEmpty(fertiMethodCode))
            {
                return false;
            }

            // Bret and HNormandie share this field with GBRET GC, unlike the BRET frequency below,
            // which omits GBRET GC.
            return FertiMethodRule.IsBretMethod(fertiMethodCode)
                || FertiMethodRule.IsHNormandieMethod(fertiMethodCode)
                || FertiMethodRule.IsGBRETGCMethod(fertiMethodCode);
        }

        /// <summary>
        /// Check if GBRET organic intake freq is available
        /// </summary>
        /// <param name="fertiMethodCode">fertiMethod code</param>
        /// <returns>true if available, false otherwise</returns>
        public static bool IsGBRETOrganicIntakeFreqAvailable(string fertiMethodCode)
        {
            if (string.IsNullOrEmpty(fertiMethodCode))
            {
                return false;
            }

            return FertiMethodRule.IsGBRETPrairieMethod(fertiMethodCode);
        }

        /// <summary>
        /// Check if GBRETGC organic intake freq is available
        /// </summary>
        /// <param name="fertiMethodCode">fertiMethod code</param>
        /// <returns>true if available, false otherwise</returns>
        public static bool IsGBRETGCOrganicIntakeFreqAvailable(string fertiMethodCode)
        {
            if (string.IsNullOrEmpty(fertiMethodCode))
            {
                return false;
            }

            return FertiMethodRule.IsGBRETGCMethod(fertiMethodCode);
        }

        /// <summary>
        /// Check if AntePenultimateDose is available
        /// </summary>
        /// <param name="mainFormulaCode">mainFormulaCode</param>
        /// <returns>true if available, false otherwise</returns>
        public static bool IsAntePenultimateDoseAvailable(string mainFormulaCode)
        {
            if (string.IsNullOrEmpty(mainFormulaCode))
            {
                return false;
            }

            // The list is rebuilt on each call; codes match by exact, case-sensitive string
            // equality.
            List<string> mainFormulaCodes = new List<string>() {
                FertiMainFormulaCode.F_X_NF,
                FertiMainFormulaCode.F_X_CAUMSW,
                FertiMainFormulaCode.F_X_CAUCAPSW,
                FertiMainFormulaCode.F_X_PCN,
                FertiMainFormulaCode.F_X_MRA,
                FertiMainFormulaCode.F_X_GBRET_GC,
                FertiMainFormulaCode.F_X_CaO
            };

            return mainFormulaCodes.Contains(mainFormulaCode);
        }

        /// <summary>
        /// Check if BRET organic intake freq is available
        /// </summary>
        /// <param name="fertiMethodCode">fertiMethod code</param>
        /// <returns>true if available, false otherwise</returns>
        public static bool IsBRETOrganicIntakeFreqAvailable(string fertiMethodCode)
        {
            if (string.IsNullOrEmpty(fertiMethodCode))
            {
                return false;
            }

            return FertiMethodRule.IsBretMethod(fertiMethodCode)
                || FertiMethodRule.IsHNormandieMethod(fertiMethodCode);
        }

        /// <summary>
        /// Check if PreviousMineralNIntake is available.
        /// </summary>
        /// <param name="fertiElement">fertiElement</param>
        /// <param name="mainFormulaNCode">mainFormulaNCode</param>
        /// <param name="hasFarmStarAndNForGRENGCOrHNormandieNOColza">true if plot has FarmStar and N intake flag nedded for GRENGC or HNormandie N with organic plot, false otherwise</param>
        /// <returns>true if available, false otherwise</returns>
        public static bool IsPreviousMineralNIntakeAvailable(
            FertiElements fertiElement,
            string mainFormulaNCode,
            bool hasFarmStarAndNForGRENGCOrHNormandieNOColza)
        {
            // Only applies when the N flag is set; other elements combined with N still qualify.
            if ((fertiElement & FertiElements.N) == FertiElements.N)
            {
                // The FarmStar flag alone is enough once N is present, whatever the formula code.
                return (mainFormulaNCode == FertiMainFormulaCode.F_X_CAUMSW
                    || mainFormulaNCode == FertiMainFormulaCode.F_X_CAUCAPSW
                    || mainFormulaNCode == FertiMainFormulaCode.F_X_PCN)
                    || hasFarmStarAndNForGRENGCOrHNormandieNOColza;
            }

            return false;
        }

        /// <summary>
        /// Check if soil analysis datas are available
        /// </summary>
        /// <param name="mainFormulaNCode">main formulaN code</param>
        /// <param name="mainFormulaCaOCode">main formula CaO code</param>
        /// <param name="unknownMethodCause">unknownMethodCause</param>
        /// <returns>true if soil analysis datas are available, false otherwise</returns>
        public static bool IsSoilAnalysisDatasAvailable(
           string mainFormulaNCode,
           string mainFormulaCaOCode,
           UnknownMethodCause unknownMethodCause)
        {
            // Both codes must be the "Autre" variants to block; one alone falls through to the
            // unknown-method check.
            if (mainFormulaNCode == FertiMainFormulaCode.F_X_Autre_F
                && mainFormulaCaOCode == FertiMainFormulaCode.F_X_Autre_F_Ca)
            {
                return false;
            }

            if (unknownMethodCause == UnknownMethodCause.NoUnknownMethodCause)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if NumberOfPreviousOrganicSupplies is available.
        /// </summary>
        /// <param name="fertiMethodCode">fertiMethod</param>
        /// <returns>true if available, false otherwise</returns>
        public static bool IsPreviousOrganicSupplyNumberAvailable(string fertiMethodCode)
        {
            // No empty-code guard here, unlike the other checks.
            return FertiMethodRule.IsGBRETForfaitaireMethod(fertiMethodCode);
        }

        /// <summary>
        /// Check if CaODose is available.
        /// </summary>
        /// <param name="mainFormulaCode">mainFormulaCode</param>
        /// <returns>true if available, false otherwise</returns>
        public static bool IsCaODoseAvailable(string mainFormulaCode)
        {
            if (string.IsNullOrEmpty(mainFormulaCode))
            {
                return false;
            }

            return mainFormulaCode == FertiMainFormulaCode.F_X_CaO;
        }
    }
}

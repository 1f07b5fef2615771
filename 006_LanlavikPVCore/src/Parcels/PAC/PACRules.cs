namespace Lanlavik.PV.Core.Parcels.PAC
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.List.Crop;

    /// <summary>
    /// PAC rules
    /// </summary>
    public static class PACRules
    {
        /// <summary>
        /// Determines whether [is crop compatible with Ukraine derogation].
        /// </summary>
        /// <param name="agriculturalSurfaceCategory">the agricultural surface category</param>
        /// <param name="pacCropCode">the crop PAC</param>
        /// <returns>
        /// True if crop compatible with Ukraine derogation, else false.
        /// </returns>
        public static bool IsPacCropCompatibleWithUkraineDerogation(AgriculturalSurfaceCategory agriculturalSurfaceCategory, string pacCropCode)
        {
            // Both conditions must hold: the surface category must be in the compatible list and
            // the crop code must not be in the excluded list. With category AS and code "SOJ" the
            // result is false.
            return GetAgriculturalSurfaceCategoryWhichAreCompatbileWithUkraineDerogation().Contains(agriculturalSurfaceCategory) && 
                   !GetPacCropCodeWhichAreIncompatbileWithUkraineDerogation().Contains(pacCropCode);
        }

        /// <summary>
        /// Get the AgriculturalSurfaceCategories which are compatible with Ukraine derogation.
        /// </summary>
        /// <returns>The AgriculturalSurfaceCategories.</returns>
        public static List<AgriculturalSurfaceCategory> GetAgriculturalSurfaceCategoryWhichAreCompatbileWithUkraineDerogation()
        {
            // Each lookup method builds a new list on every call, so callers may modify the
            // returned list without affecting later calls.
            return new List<AgriculturalSurfaceCategory>
            {
                AgriculturalSurfaceCategory.AS
            };
        }

        /// <summary>
        /// Get the PAC crop code which are incompatible with Ukraine derogation.
        /// </summary>
        /// <returns>The crop PACs.</returns>
        public static List<string> GetPacCropCodeWhichAreIncompatbileWithUkraineDerogation()
        {
            return new List<string>
            {
                "MIS", "MID", "SOJ"
            };
        }

        /// <summary>
        /// Determines whether [is crop compatbile with hemp destination] [the specified crop PAC].
        /// </summary>
        /// <param name="pacCropCode">The crop PAC.</param>
        /// <returns>True if crop is compatibile with hemp destination, else false.</returns>
        public static bool IsPacCropCompatbileWithHempDestination(string pacCropCode)
        {
            // Matching is exact and case-sensitive through List.Contains; a null code gives false.
            return GetHempPACCropCodes().Contains(pacCropCode);
        }

        /// <summary>
        /// Gets the hemp PA ccrop codes.
        /// </summary>
        /// <returns>return the hemps PAC crops code.</returns>
        public static List<string> GetHempPACCropCodes()
        {
            return new List<string> { "CHV" };
        }

        /// <summary>
        /// Determines whether [is planting date of DOM orchard allowed] [the specified pac crop code].
        /// </summary>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if planting date of DOM orchard allowed, else false.</returns>
        public static bool IsDomOrchardPlantingDateAllowed(string pacCropCode)
        {
            return GetDomOrchardPlantingDatePACCropCodes().Contains(pacCropCode);
        }

        /// <summary>
        /// Determines whether [is planting date of metropolitan orchard allowed] [the specified pac crop code].
        /// </summary>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if planting date of metropolitan orchard allowed, else false.</returns>
        public static bool IsMetroOrchardPlantingDateAllowed(string pacCropCode)
        {
            return GetMetroOrchardPlantingDatePACCropCodes().Contains(pacCropCode);
        }

        /// <summary>
        /// Get the PAC crop codes which can have DOM orchard date planting.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetDomOrchardPlantingDatePACCropCodes()
        {
            return new List<string>
            {
                "CSA", "BEF", "BCA", "AGR", "CAC", "VRG", "SHD"
            };
        }

        /// <summary>
        /// Get the PAC crop codes which can have metropolitan orchard date planting.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetMetroOrchardPlantingDatePACCropCodes()
        {
            return new List<string>
            {
                "AGR", "CBT", "CTG", "NOS", "NOX", "OLI", "PVT", "PWT", "PRU"
            };
        }

        /// <summary>
        /// Determines whether [is interplanting cover of the crop] [the specified pac crop code] allowed.
        /// </summary>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if allowed, else false.</returns>
        public static bool IsInterplantingCoverAllowed(string pacCropCode)
        {
            return GetInterplantingCoverPACCropCodes().Contains(pacCropCode);
        }

        /// <summary>
        /// Get the PAC crop codes which can have interplanting cover.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetInterplantingCoverPACCropCodes()
        {
            return new List<string>
            {
                "CID", "CIT", "AGR", "CAC", "CBT", "CTG", "NOS", "NOX", "OLI", "PVT",
                "PWT", "PRU", "VRG", "PFR", "PPP", "VRC", "PEP", "TRU", "TCR"
            };
        }

        /// <summary>
        /// Determines whether [is the crop] [the specified pac crop code] DOM only.
        /// </summary>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if the crop is DOM only, else false.</returns>
        public static bool IsDOMOnlyAllowed(string pacCropCode)
        {
            return GetDOMOnlyPACCropCodes().Contains(pacCropCode);
        }

        /// <summary>
        /// Get the PAC crop codes which are only DOM.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetDOMOnlyPACCropCodes()
        {
            return new List<string>
            {
                "ANA", "SHD", "CSA", "BEF", "BCA", "TBT", "CAC", "VNL"
            };
        }

        /// <summary>
        /// Determines whether [is farmer seed allowed for surface] [the specified agricultural surface category].
        /// </summary>
        /// <param name="agriculturalSurfaceCategory">the agricultural surface category</param>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if farmer seed allowed surface, else false</returns>
        public static bool IsFarmerSeedAllowed(AgriculturalSurfaceCategory agriculturalSurfaceCategory, string pacCropCode)
        {
            // A crop code in the farmer-seed list is allowed on any surface category; otherwise
            // the category must be AS and the code must not be in the unavailable list. For
            // example "CID" on DT is allowed, while "GRA" on AS is not.
            if ((agriculturalSurfaceCategory == AgriculturalSurfaceCategory.AS && !GetUnavailableFarmerSeedPACCropCodes().Contains(pacCropCode))
                || GetFarmerSeedPACCropCodes().Contains(pacCropCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the PAC crop codes which can have farmer seed.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetFarmerSeedPACCropCodes()
        {
            return new List<string>
            {
                "CID", "CIT", "PPH", "SPH", "HBL", "MSW"
            };
        }

        /// <summary>
        /// Get the PAC crop codes which have unavailable farmer seed.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetUnavailableFarmerSeedPACCropCodes()
        {
            return new List<string>
            {
                "GRA", "JAC", "ANA", "TBT", "JNO"
            };
        }

        /// <summary>
        /// Determines whether [is the certified seed allowed] [the specified agricultural surface category].
        /// </summary>
        /// <param name="agriculturalSurfaceCategory">the agricultural surface category</param>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if certified seed allowed, else false.</returns>
        public static bool IsCertifiedSeedAllowed(AgriculturalSurfaceCategory agriculturalSurfaceCategory, string pacCropCode)
        {
            // Same shape as the farmer-seed rule: "HBL" or "MSW" are allowed on any category; any
            // other code needs category AS and must not be in the unavailable list, so "PTR" on AS
            // is not allowed.
            if ((agriculturalSurfaceCategory == AgriculturalSurfaceCategory.AS && !GetUnavailableCertifiedSeedPACCropCodes().Contains(pacCropCode))
                || GetCertifiedSeedPACCropCodes().Contains(pacCropCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the PAC crop codes which can have certified seed.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetCertifiedSeedPACCropCodes()
        {
            return new List<string>
            {
                "HBL", "MSW"
            };
        }

        /// <summary>
        /// Get the PAC crop codes which have unavailable certified seed.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetUnavailableCertifiedSeedPACCropCodes()
        {
            return new List<string>
            {
                "PTR", "JAC", "ANA", "TBT", "JNO"
            };
        }

        /// <summary>
        /// Determines whether [is cultivated under Cover of the crop] [the specified pac crop code] allowed.
        /// </summary>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if allowed, else false.</returns>
        public static bool CultivatedUnderCoverAllowed(string pacCropCode)
        {
            if (GetCultivatedUnderCoverPACCropCodes().Contains(pacCropCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the PAC crop codes which can have a culture sous abri.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetCultivatedUnderCoverPACCropCodes()
        {
            return new List<string>
            {
                "AAR", "AIL", "AME", "ANA", "ARA", "ART", "BTN", "CAR", "CCN", "CEL",
                "CHU", "EPI", "FEV", "FLA", "FNU", "FRA", "GES", "HPC", "LBF", "LEC",
                "MDI", "MLO", "SHD", "NVT", "OIG", "PCH", "PHF", "PHS", "POR", "POT",
                "PSL", "PTC", "PVP", "RDI", "TBT", "FLP", "VRG", "PFR", "PPP", "ARP",
                "TOM", "PRF", "PME", "PEP", "PEV"
            };
        }

        /// <summary>
        /// Determines whether is crop for dehydratation allowed [the specified pac crop code].
        /// </summary>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if crop for dehydratation allowed, else false.</returns>
        public static bool IsCropForDehydratationAllowed(string pacCropCode)
        {
            if (GetCropForDehydratationPACCropCodes().Contains(pacCropCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the PAC crop codes which can have a culture for déshydratation.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetCropForDehydratationPACCropCodes()
        {
            return new List<string>
            {
                "FNU", "FVL", "FVP", "GES", "LDH", "LDP", "LEC", "LOT", "LUZ", "MLF",
                "PAG", "PHI", "PPR", "SAI", "TRE", "VES"
            };
        }

        /// <summary>
        /// Determines whether [is declared as IAE allowed] [the specified pac crop code].
        /// </summary>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if declared as IAE allowed, else false.</returns>
        public static bool IsDeclaredAsIAEAllowed(string pacCropCode)
        {
            // The list behind this check is private, so this method is the only way to query it.
            return GetDeclarableAsIAECropCodes().Contains(pacCropCode);
        }

        /// <summary>
        /// Get the PAC crop codes which can be declared as "IAE".
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        private static List<string> GetDeclarableAsIAECropCodes()
        {
            return new List<string> { "JAC", "BFS", "BOR", "BTA" };
        }

        /// <summary>
        /// Get the PAC crop codes which do not use phyto.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        private static List<string> GetNonUseOfPhytoCropCodes()
        {
            return new List<string>
            {
                "JAC"
            };
        }

        /// <summary>
        /// Determines whether [is nonUseOfPhyto allowed] [the specified pac crop code].
        /// </summary>
        /// <param name="pacCropCode">The pac crop code.</param>
        /// <returns>True if non use of phyto is allowed for the crop, else false.</returns>
        public static bool IsNonUseOfPhytoAllowed(string pacCropCode)
        {
            // The list behind this check is private, so this method is the only way to query it.
            return GetNonUseOfPhytoCropCodes().Contains(pacCropCode);
        }

        /// <summary>
        /// Determines whether [is the ploughing period] [the specified pac crop code] allowed.
        /// </summary>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if allowed, else false.</returns>
        public static bool PloughingPeriodAllowed(string pacCropCode)
        {
            if (GetPloughingPeriodPACCropCodes().Contains(pacCropCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the PAC crop codes which can have a ploughing period.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetPloughingPeriodPACCropCodes()
        {
            return new List<string>
           {
               "PPH", "SPH"
           };
        }
        /// <summary>
        /// Determines whether [is the secondary crop code] [the specified pac crop code] allowed.
        /// </summary>
        /// <param name="agriculturalSurfaceCategory">the agricultural surface category</param>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if allowed, else false.</returns>
        public static bool SecondaryPACCropAllowed(AgriculturalSurfaceCategory agriculturalSurfaceCategory, string pacCropCode)
        {
            // Only category AS can have a secondary crop, and even then not for the three excluded
            // codes; every other category gives false whatever the code.
            if (agriculturalSurfaceCategory == AgriculturalSurfaceCategory.AS
                && !GetUnavailableSecondaryPACCropCodes().Contains(pacCropCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the PAC crop codes which have unavailable secondaries PAC crops.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetUnavailableSecondaryPACCropCodes()
        {
            return new List<string>
            {
                "ANA", "JNO", "TBT"
            };
        }

        /// <summary>
        /// Determines whether [is seed destination allowed] [the specified pac crop code].
        /// </summary>
        /// <param name="agriculturalSurfaceCategory">the agricultural surface category</param>
        /// <param name="pacCropCode">the PAC crop code</param>
        /// <returns>True if seed destination is allowed, else false.</returns>
        public static bool SeedDestinationAllowed(AgriculturalSurfaceCategory agriculturalSurfaceCategory, string pacCropCode)
        {
            // The allowed list is checked before the category, so "CID" or "CIT" are accepted on
            // any category, including ones outside AS, DT and SPR.
            if (GetSeedDestinationPACCropCodes().Contains(pacCropCode))
            {
                return true;
            }
            else if ((agriculturalSurfaceCategory == AgriculturalSurfaceCategory.AS
                || agriculturalSurfaceCategory == AgriculturalSurfaceCategory.DT
                || agriculturalSurfaceCategory == AgriculturalSurfaceCategory.SPR)
                && !GetUnavailableSeedDestinationPACCropCodes().Contains(pacCropCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the PAC crop codes which can have seed destination.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetSeedDestinationPACCropCodes()
        {
            return new List<string>
            {
                "CID", "CIT"
            };
        }

        /// <summary>
        /// Get the PAC crop codes which have unavailable seeds destination.
        /// </summary>
        /// <returns>The crop PAC codes.</returns>
        public static List<string> GetUnavailableSeedDestinationPACCropCodes()
        {
            return new List<string>
            {
                "JAC", "JNO", "TCR"
            };
        }

        /// <summary>
        /// Gets the Plowing / Conversion departments.
        /// </summary>
        /// <returns>List of departments</returns>
        public static List<string> GetPPDepartments()
        {
            // Department codes are compared as exact strings, so a code written without its
            // leading zero, such as "8", does not match "08".
            return new List<string> { "08", "10", "14", "22", "27", "29", "35", "44", "49", "50", "51", "52", "53", "54", "55", "56", "57", "61", "67", "68", "72", "76", "85", "88" };
        }

        /// <summary>
        /// Gets the Mandatory Reimplantation departments.
        /// </summary>
        /// <returns>List of departments</returns>
        public static List<string> GetMandatoryReimplantationDepartments()
        {
            // Every department in this list is also in the plowing and conversion list.
            return new List<string> { "14", "27", "44", "49", "50", "53", "61", "72", "76", "85" };
        }

        /// <summary>
        /// Determines if given department is part of Plowing / Conversion departments.
        /// </summary>
        /// <param name="departmentCode">Department code</param>
        /// <returns>True if department is a PP departments, otherwise, false</returns>
        public static bool IsPPDepartment(string departmentCode)
        {
            return GetPPDepartments().Contains(departmentCode);
        }

        /// <summary>
        /// Determines if given department is part of Mandatory Reimplantation departments.
        /// </summary>
        /// <param name="departmentCode">Department code</param>
        /// <returns>True if department is a Mandatory Reimplantation department, otherwise, false</returns>
        public static bool IsMandatoryReimplantationDepartment(string departmentCode)
        {
            return GetMandatoryReimplantationDepartments().Contains(departmentCode);
        }

        /// <summary>
        /// Determines if PP conversion is available for given department.
        /// </summary>
        /// <param name="departmentCode">Department code</param>
        /// <returns>True if PP conversion is available, otherwise, false</returns>
        public static bool PPConversionAllowed(string departmentCode)
        {
            // Conversion and plowing availability currently depend on the same department list.
            return IsPPDepartment(departmentCode);
        }

        /// <summary>
        /// Determines if PP conversion is NOT editable from agricultural surface category.
        /// </summary>
        /// <param name="agriculturalSurfaceCategory">The agricultural surface category</param>
        /// <returns>True if PP conversion is NOT editable, otherwise, false</returns>
        public static bool PPConversionImmutable(AgriculturalSurfaceCategory? agriculturalSurfaceCategory)
        {
            // A null category counts as immutable; only DT makes conversion editable.
            return !agriculturalSurfaceCategory.HasValue || agriculturalSurfaceCategory.Value != AgriculturalSurfaceCategory.DT;
        }

        /// <summary>
        /// Determines if PP plowing is available for given department.
        /// </summary>
        /// <param name="departmentCode">Department code</param>
        /// <returns>True if PP plowing is available, otherwise, false</returns>
        public static bool PPPlowingAllowed(string departmentCode)
        {
            return IsPPDepartment(departmentCode);
        }

        /// <summary>
        /// Determines if PP plowing is NOT editable from agricultural surface category.
        /// </summary>
        /// <param name="agriculturalSurfaceCategory">The agricultural surface category</param>
        /// <returns>True if PP plowing is NOT editable, otherwise, false</returns>
        public static bool PPPlowingImmutable(AgriculturalSurfaceCategory? agriculturalSurfaceCategory)
        {
            // A null category counts as immutable; only SPR and AS make plowing editable.
            return !agriculturalSurfaceCategory.HasValue || (agriculturalSurfaceCategory.Value != AgriculturalSurfaceCategory.SPR && agriculturalSurfaceCategory.Value != AgriculturalSurfaceCategory.AS);
        }

        /// <summary>
        /// Determines if the agricultural surface category contains PP operation.
        /// </summary>
        /// <param name="agriculturalSurfaceCategory">The agricultural surface category</param>
        /// <returns>True if agricultural surface category contains PP operation, otherwise, false</returns>
        public static bool IsAgriculturalSurfaceCategoryPP(AgriculturalSurfaceCategory? agriculturalSurfaceCategory)
        {
            // This returns exactly the same as PPConversionImmutable: true for null or any
            // category other than DT.
            return !agriculturalSurfaceCategory.HasValue || agriculturalSurfaceCategory.Value != AgriculturalSurfaceCategory.DT;
        }

        /// <summary>
        /// Determines if Mandatory Reimplantation is available for given agricultural surface category.
        /// </summary>
        /// <param name="agriculturalSurfaceCategory">The agricultural surface category</param>
        /// <returns>True if MANDATORY REIMPLANTATION is available, otherwise, false</returns>
        public static bool IsMandatoryReimplantationAvailable(AgriculturalSurfaceCategory? agriculturalSurfaceCategory)
        {
            // The reverse of IsAgriculturalSurfaceCategoryPP: only DT gives true, and null gives
            // false.
            return agriculturalSurfaceCategory.HasValue && agriculturalSurfaceCategory.Value == AgriculturalSurfaceCategory.DT;
        }
    }
}

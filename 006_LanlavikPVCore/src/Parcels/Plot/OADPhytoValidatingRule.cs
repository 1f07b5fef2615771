/*
 * Checks the fields an OAD phyto validation entity needs and fills its defaults.
 * CheckRequiredFields gathers every missing field into one BusinessResult. Which fields are
 * required depends on the entity's OADPhytoKindId and the category passed in, and the technician
 * rule also reads the prescriber's national identification. InitializeDefaultValues presets the
 * date, farm, harvest year and prescriber from a default filter.
 */
using System;
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.OAD;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class OADPhytoValidatingRule
    {
        /// <summary>
        /// Prescriber national identification for which a missing technician is not reported.
        /// </summary>
        private const string SiretBASF = "57210550000340";

        public static BusinessResult CheckRequiredFields(OADPhytoValidating entity, OADPhytoCategory oadPhytoCategory, LookupThird prescriber)
        {
            BusinessResult result = new BusinessResult();

            if (GuidHelper.IsNullOrEmpty(entity.FarmId))
                result.AddError(() => entity.FarmId, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.OAD.Message.FarmRequiredError");

            // For the Mileos kind, only the organism name is required, and only in the Mileos
            // category. Prescriber and technician are checked only for other kinds.
            if (entity.OADPhytoKindId == OADPhytoKind.Mileos.ToInt())
            {
                if (oadPhytoCategory == OADPhytoCategory.Mileos && string.IsNullOrEmpty(entity.MileosOrganismName))
                {
                    result.AddError(() => entity.MileosOrganismName, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.OAD.Message.PrescriberError", ApplicationResources.Instance.GetString("Core.Parcels.Plot.OAD.Message.Distributor"));
                }
            }
            else
            {
                if (oadPhytoCategory == OADPhytoCategory.Mileos)
                {
                    if (GuidHelper.IsNullOrEmpty(entity.PrescriberId))
                        result.AddError(() => entity.PrescriberId, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.OAD.Message.PrescriberError", ApplicationResources.Instance.GetString("Core.Parcels.Plot.OAD.Message.Prescriber"));
                }

                // Example: another kind, the Mileos category and no technician gives an error,
                // unless the prescriber's NationalIdentification equals the constant above.
                if (GuidHelper.IsNullOrEmpty(entity.TechnicianId) && oadPhytoCategory == OADPhytoCategory.Mileos)
                {
                    if (prescriber.NationalIdentification != SiretBASF)
                        result.AddError(() => entity.TechnicianId, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.OAD.Message.TechnicianError");
                }
            }

            // A date equal to DateTime.MinValue counts as missing, the same as no value.
            if (!entity.ValidationDate.HasValue || DateHelper.IsEqualTo(entity.ValidationDate, DateTime.MinValue))
                result.AddError(() => entity.ValidationDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.OAD.Message.ValidationDateRequiredError");

            if (entity.OADPhytoKindId == OADPhytoKind.Previlis.ToInt() && StringHelper.IsNullOrEmpty(entity.MeteusEmail))
                result.AddError(() => entity.MeteusEmail, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.OAD.Message.CheckMeteusRightError");

            return result;
        }

        public static void InitializeDefaultValues(OADPhytoValidating oad, DefaultFilterSettings defaultFilter, Guid? prescriberId)
        {
            // Sets today's date, overwriting any earlier value. FarmId is preset only when the
            // filter holds exactly one farm, so zero or several farms leave it as it was.
            oad.ValidationDate = DateTime.Today;

            if (defaultFilter.FarmIds.Count == 1)
            {
                oad.FarmId = defaultFilter.FarmIds[0];
            }

            oad.HarvestYearId = defaultFilter.HarvestYearId;

            if (prescriberId != null)
                oad.PrescriberId = prescriberId.Value;
        }
    }
}

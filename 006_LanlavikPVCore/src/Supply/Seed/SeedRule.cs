using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>Seed rules</summary>
    public class SeedRule : SupplyRule<Common.Supply.Seed.Seed>
    {
        /// <summary>Initialize new seed parameters</summary>
        /// <param name="seed">The seed to save</param>
        /// <param name="supplyKindId">Seed kind identifier</param>
        /// <param name="farmGroupId">Selected Farm group identifier</param>
        public void InitializeDefaultValues(Common.Supply.Seed.Seed seed, int supplyKindId, Guid? farmGroupId)
        {
            // A new seed built here is only local and the caller never sees it, so callers should
            // pass an existing seed.
            if (seed == null)
            {
                seed = new Common.Supply.Seed.Seed();
            }
            // Any Id already set is replaced, so calling this on a saved seed gives it a new
            // identity.
            seed.Id = Guid.NewGuid();
            seed.SupplyDescription.SupplyKindId = supplyKindId;
            seed.FarmGroupId = farmGroupId;
            seed.SupplyDescription.IsVisible = 1;
        }

       /// <summary>
        /// Check required seed fields
        /// </summary>
        /// <param name="seed">The seed</param>
        /// <param name="isDoseNumberVisible">Check if object DoseNumber is requiered to check</param>
        /// <returns>
        /// Busines errors wich can add are
        /// 1. Supply name is mandatory. User must inform supply name
        /// 2. Suppÿly kind is mandatory. User must inform a supply kind
        /// 3. Supply unit is mamdatory. User must inform a unit
        /// 4. Variety is mandatory.User must inform a variety
        /// 5. Dose seed number must not be negative when it is visible.
        /// </returns>
        public BusinessResult CheckRequiredFields(Common.Supply.Seed.Seed seed, bool isDoseNumberVisible)
        {
            ParameterHelper.CheckNullParameter(seed, "seed");
            var br = new BusinessResult();

            // The base required-field checks run first, and their result is merged so the
            // seed-specific rules can change it.
            var existingResult = CheckRequiredFields(seed);
            br.Merge(existingResult);

            if (br.HasViolations(BusinessErrorKindsPV.FieldRef.Required))
            {
                foreach (var violation in br.AllViolations(BusinessErrorKindsPV.FieldRef.Required))
                {
                    // Seeds show their name through TmpName, so the base Name error is cleared and
                    // reported again on TmpName with a seed message.
                    if (violation.PropertyName == "Name")
                    {
                        br.EntitiesRef[seed].PropertiesRef["SupplyDescription"].EntityChildRef[seed.SupplyDescription].PropertiesRef["Name"].Violations.Clear();

                        // The %Activity% token in the key is left as it is; something else fills
                        // it in when the message is resolved.
                        br.EntitiesRef[seed].PropertiesRef["SupplyDescription"].EntityChildRef[seed.SupplyDescription].PropertiesRef["TmpName"].Violations.Add(
                            BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error,
                            "Core.Supply.Seed.%Activity%.Message.SeedNameRequired");
                    }
                }
            }

            if (seed.VarietyHarvestId == Guid.Empty)
            {
                br.EntitiesRef[seed].PropertiesRef["VarietyHarvestId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error,
                    "Core.Supply.Seed.%Activity%.Message.SeedVarietyRequired");
            }

            // A dose of zero is accepted, and a negative dose is reported only when the dose field
            // is shown.
            if (isDoseNumberVisible && seed.DoseSeedNumber < 0)
            {
                // This uses BusinessErrorKinds rather than BusinessErrorKindsPV because it reports
                // an input format error, not a missing field.
                br.EntitiesRef[seed].PropertiesRef["DoseSeedNumber"].Violations.Add(
                    BusinessErrorKinds.FieldRef.InputFormat, BusinessViolationLevel.Error,
                    "Core.Supply.Seed.Message.SeedDoseNumberInputFormat");
            }

            return br;
        }
    }
}

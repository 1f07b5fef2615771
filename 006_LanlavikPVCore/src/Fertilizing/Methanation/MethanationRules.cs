using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.Methanation;
using System;

namespace Lanlavik.PV.Core.Fertilizing.Methanation
{
    /// <summary>
    /// Provide the rules on the <see cref="PERMethanation"/>.
    /// </summary>
    public static class MethanationRules
    {
        /// <summary>
        /// Initialize the default values while persisting a <see cref="PERMethanation"/>
        /// </summary>
        /// <param name="newMethanation">New methanation.</param>
        /// <param name="farmId">The farm id.</param>
        /// <param name="harvestYearId">The harvest year id.</param>
        /// <param name="lookupMethaKind">The methanation kind.</param>
        public static void InitializePERDefaultValues(PERMethanation newMethanation, Guid farmId, Guid harvestYearId, LookupOFAGMethanationKind lookupMethaKind)
        {
            // Throws before anything is written, so a null methanation never reaches the lookup
            // copy below.
            ParameterHelper.CheckNullParameter(newMethanation, "newMethanation");

            newMethanation.Id = Guid.NewGuid();
            newMethanation.FarmId = farmId;
            newMethanation.HarvestYearId = harvestYearId;
            // lookupMethaKind is not null-checked. A null kind throws here, after Id, FarmId and
            // HarvestYearId have already been set.
            newMethanation.OFAGMethanationKindId = lookupMethaKind.Id;

            // Non-manageable kinds carry fixed N and P values, so they are copied from the lookup.
            // Manageable kinds leave N and P as the caller set them, for user input.
            if (!lookupMethaKind.IsManageable)
            {
                newMethanation.N = lookupMethaKind.N;
                newMethanation.P = lookupMethaKind.P;
            }
        }

        /// <summary>
        /// Check the PER methanation.
        /// </summary>
        /// <param name="methanation">The PER methanation.</param>
        /// <param name="br">The business result to populate.</param>
        public static void CheckPERMethanation(PERMethanation methanation, BusinessResult br)
        {
            // Zero means no kind was chosen, so it is reported as a blocking Required violation
            // keyed by the entity and property name.
            if (methanation.OFAGMethanationKindId == 0)
            {
                br.EntitiesRef[methanation].PropertiesRef[nameof(PERMethanation.OFAGMethanationKindId)].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Blocking, "Core.Fertilizing.Methanation.Message.OFAGMethanationKindRequired");
            }
        }
    }
}

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using System;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Rule for <see cref="ExclusionCause"/>
    /// </summary>
    public static class ExclusionCauseRule
    {
        /// <summary>
        /// Sets default values for the given <see cref="ExclusionCause"/>.
        /// </summary>
        /// <param name="cause">The exclusion cause</param>
        /// <param name="rightLinkLevel">The right link level</param>
        /// <param name="defaultFilter">The <see cref="DefaultFilterSettings"/></param>
        /// <param name="objectBusinessKindId">The id of the object business kind</param>
        public static void SetDefaultValues(ExclusionCause cause, RightLinkLevel rightLinkLevel,
            DefaultFilterSettings defaultFilter, Guid objectBusinessKindId)
        {
            cause.Id = Guid.NewGuid();
            cause.Name = string.Empty;
            cause.Comment = string.Empty;
            if (rightLinkLevel == RightLinkLevel.MultiFarm)
            {
                // An empty default farm group leaves FarmGroupId unchanged.
                Guid groupFarmId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(defaultFilter);
                if (groupFarmId != Guid.Empty)
                {
                    cause.FarmGroupId = groupFarmId;
                }
            }
            cause.ObjectBusinessKindId = objectBusinessKindId;
        }

        /// <summary>
        /// Validates the given <see cref="ExclusionCause"/> and returns violations in the given <see cref="BusinessResult"/>
        /// </summary>
        /// <param name="br">The <see cref="BusinessResult"/></param>
        /// <param name="cause">The <see cref="ExclusionCause"/> to check</param>
        /// <param name="rightLinkLevel">The right link level</param>
        public static void Validate(BusinessResult br, ExclusionCause cause, RightLinkLevel rightLinkLevel)
        {
            // Multi-farm causes need a farm group, and super-admin causes must not have one; other
            // levels are not checked.
            if (rightLinkLevel == RightLinkLevel.MultiFarm && cause.FarmGroupId == Guid.Empty)
            {
                br.EntitiesRef[cause].PropertiesRef["FarmGroupId"].Violations.Add(
                    BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Error,
                    "Core.Map.Spreading.ExclusionCauseMessage.FarmGroupRequired");
            }
            if (rightLinkLevel == RightLinkLevel.SuperAdmin && cause.FarmGroupId != Guid.Empty)
            {
                br.EntitiesRef[cause].PropertiesRef["FarmGroupId"].Violations.Add(
                    BusinessErrorKinds.FieldRef.FieldRefBase, BusinessViolationLevel.Error);
            }
        }

        /// <summary>
        /// Check if the farm group field should be read only or not having the given customer and third user kind.
        /// </summary>
        /// <param name="customer">The current <see cref="CustomerKind"/> </param>
        /// <param name="thirdUser">The current <see cref="ThirdUserKind"/></param>
        public static bool FarmGroupEditable(CustomerKind customer, ThirdUserKind thirdUser)
        {
            // Only a driver society administrator who is a standard third user gets true.
            return customer == CustomerKind.DriverSocietyAdministrator && thirdUser == ThirdUserKind.StandardTtc;
        }
    }
}

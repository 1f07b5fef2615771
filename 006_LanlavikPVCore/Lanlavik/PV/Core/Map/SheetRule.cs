using System;
using System.Globalization;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>Rules of the map sheets.</summary>
    public static class SheetRule
    {
        /// <summary>
        /// Whether the user may add a sheet of a kind shared at a level: he needs a right on the kind's function, and
        /// on the right the kind asks at the sheet's level (domain, farm group, farm) when it asks one.
        /// </summary>
        /// <param name="functionnalRightId">The function of the sheet kind.</param>
        /// <param name="domainRightId">The right the kind asks for sheets shared with the domain (none when null).</param>
        /// <param name="farmGroupRightId">The right the kind asks for sheets shared with a farm group (none when null).</param>
        /// <param name="farmRightId">The right the kind asks for sheets of a farm (none when null).</param>
        /// <param name="rightLinkLevel">The level the sheet is shared at.</param>
        /// <param name="getFunction">The user's function of an id (null when he has none).</param>
        /// <param name="sheetBusinessKindType">The type of the sheet kind.</param>
        public static bool CanAddSheet(int functionnalRightId, int? domainRightId, int? farmGroupRightId, int? farmRightId,
            RightLinkLevel rightLinkLevel, Func<string, IFunction> getFunction, SheetBusinessKindType sheetBusinessKindType)
        {
            if (!HasRight(functionnalRightId, getFunction))
            {
                return false;
            }

            switch (rightLinkLevel)
            {
                case RightLinkLevel.Domain:
                    return !domainRightId.HasValue || HasRight(domainRightId.Value, getFunction);
                case RightLinkLevel.FarmGroup:
                    return !farmGroupRightId.HasValue || HasRight(farmGroupRightId.Value, getFunction);
                case RightLinkLevel.Farm:
                    return !farmRightId.HasValue || HasRight(farmRightId.Value, getFunction);
                default:
                    return true;
            }
        }

        private static bool HasRight(int functionId, Func<string, IFunction> getFunction)
        {
            IFunction function = getFunction(functionId.ToString(CultureInfo.InvariantCulture));
            return function != null && function.RightType != RightType.None;
        }
    }
}

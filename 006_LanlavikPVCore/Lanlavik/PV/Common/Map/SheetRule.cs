using System;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Rules on map sheets shared by the server and the client.</summary>
    public static class SheetRule
    {
        /// <summary>
        /// Whether the user may add a sheet of a kind: the user must hold the kind's functional right, and, for the
        /// level the sheet is linked at (domain, farm group or farm), the kind's right of that level when it has one.
        /// A functional right id of 0 or less means the kind needs no right. System sheets need only the functional
        /// right.
        /// </summary>
        public static bool CanAddSheet(int? functionnalRightId, int? domainRightId, int? farmGroupRightId, int? farmRightId,
            RightLinkLevel rightLinkLevel, Func<string, IFunction> getFunction, SheetBusinessKindType sheetBusinessKindType)
        {
            if (getFunction == null)
                throw new ArgumentNullException(nameof(getFunction));

            if (functionnalRightId.HasValue && functionnalRightId.Value > 0 && !HasRight(functionnalRightId.Value, getFunction))
                return false;

            if (sheetBusinessKindType == SheetBusinessKindType.System)
                return true;

            int? linkedRightId = rightLinkLevel switch
            {
                RightLinkLevel.Domain => domainRightId,
                RightLinkLevel.FarmGroup => farmGroupRightId,
                RightLinkLevel.Farm => farmRightId,
                _ => null
            };

            return !linkedRightId.HasValue || linkedRightId.Value <= 0 || HasRight(linkedRightId.Value, getFunction);
        }

        private static bool HasRight(int rightId, Func<string, IFunction> getFunction)
        {
            IFunction function = getFunction(rightId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return function != null && function.RightType != RightType.None;
        }
    }
}

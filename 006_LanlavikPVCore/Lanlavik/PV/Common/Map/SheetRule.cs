using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config.Sheet;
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

        /// <summary>
        /// Gives a new sheet its default values: an id, an empty business kind (chosen next in the sheet's form, which
        /// then copies the kind's scales, data source and right level) and a user sheet, not a system one.
        /// </summary>
        public static void InitializeDefaultValues(Sheet sheet, BusinessResult businessResult)
        {
            if (sheet.Id == Guid.Empty)
                sheet.Id = Guid.NewGuid();
            if (sheet.SheetBusinessKind == null)
                sheet.SheetBusinessKind = new SheetBusinessKind();
            sheet.IsSystem = 0;
        }

        /// <summary>
        /// Checks a sheet before it is kept: it needs a name and a business kind, and its minimum scale may not be
        /// above its maximum scale when both are given.
        /// </summary>
        public static void CheckSheet(Sheet sheet, BusinessResult businessResult)
        {
            if (string.IsNullOrWhiteSpace(sheet.Name))
            {
                businessResult.AddError(() => sheet.Name, BusinessErrorKinds.FieldRef.Required, "Core.Map.Config.Sheet.Message.NameRequired");
            }
            if (sheet.SheetBusinessKind == null || sheet.SheetBusinessKind.Id == Guid.Empty)
            {
                businessResult.AddError(() => sheet.SheetBusinessKind, BusinessErrorKinds.FieldRef.Required, "Core.Map.Config.Sheet.Message.SheetBusinessKindRequired");
            }
            if (sheet.MinScale.HasValue && sheet.MaxScale.HasValue && sheet.MinScale.Value > sheet.MaxScale.Value)
            {
                businessResult.AddError(() => sheet.MinScale, BusinessErrorKinds.FieldRef.InputFormat, "Core.Map.Config.Sheet.Message.MinScaleGreaterThanMaxScale");
                businessResult.AddError(() => sheet.MaxScale, BusinessErrorKinds.FieldRef.InputFormat, "Core.Map.Config.Sheet.Message.MinScaleGreaterThanMaxScale");
            }
        }

        private static bool HasRight(int rightId, Func<string, IFunction> getFunction)
        {
            IFunction function = getFunction(rightId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return function != null && function.RightType != RightType.None;
        }
    }
}

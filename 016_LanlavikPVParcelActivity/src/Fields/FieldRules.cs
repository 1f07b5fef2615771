/*
 * Validates sets of fields for activities and returns Result values carrying conflict errors
 * instead of throwing. Field kinds and harvest-year agreement come from IFieldDataAccess. The
 * static helper expands a possibly composite plot-kind code into the set of basic kinds it covers.
 */
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.ParcelActivity.Fields.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Fields;

internal sealed class FieldRules(IFieldDataAccess fieldDataAccess) : IFieldRules
{
    /// <summary>
    /// Reports every problem rather than stopping at the first. For ids [a, b], where a is unknown
    /// and b is a CIP field, it returns two errors: ACTIVITY_FIELD_ID_INCORRECT for a and
    /// ACTIVITY_FIELD_WITH_WRONG_TYPE for b. An empty list yields success.
    /// </summary>
    public Result AreFieldsExistAndMainSecondaryOrCIP(List<Guid> fieldIds)
    {
        // One batched lookup returns a dictionary from field id to plot kind. An id missing from
        // it is treated as a field that does not exist.
        var dic = fieldDataAccess.GetDicIdAndPVPlotKindId(fieldIds);

        var errors = new List<Error>();

        foreach (var fieldId in fieldIds)
        {
            if (!dic.TryGetValue(fieldId, out int fieldKind))
            {
                errors.Add(Error.Conflict("ACTIVITY_FIELD_ID_INCORRECT",
                    $"Field ID '{fieldId}' does not exist"));
                // An unknown field has no kind to check, so the type test is skipped to avoid a
                // second error for the same id.
                continue;
            }

            // Only MAIN, SECONDARY and PREVIOUS_UNDERSOWN pass, so CIP and any other kind value is
            // rejected here.
            if (!fieldKind.Equals(PvPlotKindEnum.MAIN) && !fieldKind.Equals(PvPlotKindEnum.SECONDARY) &&
                !fieldKind.Equals(PvPlotKindEnum.PREVIOUS_UNDERSOWN))
            {
                errors.Add(Error.Conflict("ACTIVITY_FIELD_WITH_WRONG_TYPE",
                    $"The field (id: {fieldId}) is not a main plot, or secondary plot, or previous undersown plot"));
            }
        }

        if (errors.Count > 0)
        {
            // The collected list is returned as the failing Result, so callers see all errors
            // together.
            return errors;
        }

        return Result.Success();
    }

    public Result DoFieldsHaveSameHarvestYear(List<Guid> fieldIds)
    {
        Result<bool> result = fieldDataAccess.DoFieldsHaveSameHarvestYear(fieldIds);

        if (!result.IsSuccess)
        {
            // A data-access failure is passed on unchanged. This keeps a failed query distinct
            // from fields that simply differ in harvest year.
            return result.Errors;
        }

        // A successful query answering false becomes a single conflict error.
        if (!result.Value)
        {
            return Error.Conflict("ACTIVITY_FIELDS_WITH_SEVERAL_HARVEST_YEAR",
                "Fields do not have the same HarvestYear");
        }

        return Result.Success();
    }
    
    /// <summary>
    /// Turns a requested kind code into the basic plot kinds it covers. MAIN_OR_CIP gives {CIP,
    /// MAIN}, and ALL_KIND gives all four. The set makes insertion order irrelevant to callers.
    /// </summary>
    public static HashSet<int> ConvertFieldKindToPVPlotKinds(int fieldKind)
    {
        HashSet<int> allPVPlotKinds =[];

        switch (fieldKind)
        {
            case PvPlotKindEnum.MAIN:
                allPVPlotKinds.Add(PvPlotKindEnum.MAIN);
                break;
            case PvPlotKindEnum.SECONDARY:
                allPVPlotKinds.Add(PvPlotKindEnum.SECONDARY);
                break;
            case PvPlotKindEnum.MAIN_OR_SECONDARY:
                allPVPlotKinds.Add(PvPlotKindEnum.MAIN);
                allPVPlotKinds.Add(PvPlotKindEnum.SECONDARY);
                break;
            case PvPlotKindEnum.PREVIOUS_UNDERSOWN:
                allPVPlotKinds.Add(PvPlotKindEnum.PREVIOUS_UNDERSOWN);
                break;
            case PvPlotKindEnum.MAIN_OR_PREVIOUS_UNDERSOWN:
                allPVPlotKinds.Add(PvPlotKindEnum.PREVIOUS_UNDERSOWN);
                allPVPlotKinds.Add( PvPlotKindEnum.MAIN);
                break;
            case PvPlotKindEnum.SECONDARY_OR_PREVIOUS_UNDERSOWN:
                allPVPlotKinds.Add(PvPlotKindEnum.PREVIOUS_UNDERSOWN);
                allPVPlotKinds.Add(PvPlotKindEnum.SECONDARY);
                break;
            case PvPlotKindEnum.MAIN_OR_SECONDARY_OR_PREVIOUS_UNDERSOWN:
                allPVPlotKinds.Add(PvPlotKindEnum.PREVIOUS_UNDERSOWN);
                allPVPlotKinds.Add(PvPlotKindEnum.MAIN);
                allPVPlotKinds.Add(PvPlotKindEnum.SECONDARY);
                break;
            case PvPlotKindEnum.CIP:
                allPVPlotKinds.Add(PvPlotKindEnum.CIP);
                break;
            case PvPlotKindEnum.MAIN_OR_CIP:
                allPVPlotKinds.Add(PvPlotKindEnum.CIP);
                allPVPlotKinds.Add(PvPlotKindEnum.MAIN);
                break;
            case PvPlotKindEnum.SECONDARY_OR_CIP:
                allPVPlotKinds.Add(PvPlotKindEnum.CIP);
                allPVPlotKinds.Add(PvPlotKindEnum.SECONDARY);
                break;
            case PvPlotKindEnum.MAIN_OR_SECONDARY_OR_CIP:
                allPVPlotKinds.Add(PvPlotKindEnum.CIP);
                allPVPlotKinds.Add(PvPlotKindEnum.MAIN);
                allPVPlotKinds.Add(PvPlotKindEnum.SECONDARY);
                break;
            case PvPlotKindEnum.CIP_OR_PREVIOUS_UNDERSOWN:
                allPVPlotKinds.Add(PvPlotKindEnum.CIP);
                allPVPlotKinds.Add(PvPlotKindEnum.PREVIOUS_UNDERSOWN);
                break;
            case PvPlotKindEnum.MAIN_OR_CIP_OR_PREVIOUS_UNDERSOWN:
                allPVPlotKinds.Add(PvPlotKindEnum.CIP);
                allPVPlotKinds.Add(PvPlotKindEnum.PREVIOUS_UNDERSOWN);
                allPVPlotKinds.Add(PvPlotKindEnum.MAIN);
                break;
            case PvPlotKindEnum.SECONDARY_OR_CIP_OR_PREVIOUS_UNDERSOWN:
                allPVPlotKinds.Add(PvPlotKindEnum.CIP);
                allPVPlotKinds.Add(PvPlotKindEnum.PREVIOUS_UNDERSOWN);
                allPVPlotKinds.Add(PvPlotKindEnum.SECONDARY);
                break;
            case PvPlotKindEnum.ALL_KIND:
                allPVPlotKinds.Add(PvPlotKindEnum.CIP);
                allPVPlotKinds.Add(PvPlotKindEnum.PREVIOUS_UNDERSOWN);
                allPVPlotKinds.Add(PvPlotKindEnum.MAIN);
                allPVPlotKinds.Add(PvPlotKindEnum.SECONDARY);
                break;
            // Any code not listed, including unknown values, widens to all four basic kinds, the
            // same result as ALL_KIND, instead of failing.
            default:
                allPVPlotKinds.Add(PvPlotKindEnum.MAIN);
                allPVPlotKinds.Add(PvPlotKindEnum.SECONDARY);
                allPVPlotKinds.Add(PvPlotKindEnum.PREVIOUS_UNDERSOWN);
                allPVPlotKinds.Add(PvPlotKindEnum.CIP);
                break;
        }

        return allPVPlotKinds;
    }
}

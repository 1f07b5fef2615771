// Stand-in for IW.Errors.ResultErrors, the catalogue of result errors (called members only).
using Lanlavik.PV.Shared.ErrorHandler;

namespace IW.Errors;

public static class ResultErrors
{
    /// <summary>
    /// Errors of the creation of a TFI recalculation task.
    /// </summary>
    public static class CreateRecalculateTfiTask
    {
        public static readonly Error HarvestYearIdEmpty = Error.Validation("RECALCULATE_TFI_TASK_HARVEST_YEAR_ID_EMPTY", "HarvestYearId cannot be empty.");

        public static readonly Error DomainIdEmpty = Error.Validation("RECALCULATE_TFI_TASK_DOMAIN_ID_EMPTY", "DomainId must be greater than 0.");

        public static readonly Error DataSetLabelNull = Error.Validation("RECALCULATE_TFI_TASK_DATA_SET_LABEL_NULL", "DataSetLabel cannot be null.");

        public static readonly Error UserIdEmpty = Error.Validation("RECALCULATE_TFI_TASK_USER_ID_EMPTY", "UserId cannot be empty.");
    }
}

/*
 * Validates paging requests: Page must be at least 1 and Limit must lie between 1 and 200. Each
 * failure maps to an Error through WithResultError. PaginationManager substitutes defaults for
 * such values, but this validator rejects them.
 */
namespace Lanlavik.PV.Shared.Validators
{
    using FluentValidation;
    using Lanlavik.PV.Shared.ErrorHandler;
    using Lanlavik.PV.Shared.Requests;

    public class PaginationValidator : AbstractValidator<IPaginationRequest>
    {
        public PaginationValidator()
        {
            RuleFor(x => x.Page).GreaterThan(0).WithResultError(Error.Validation("Page", "Page must be greater than 0."));
            // A limit of 0 fails only the first rule, and 201 fails only the second.
            RuleFor(x => x.Limit).GreaterThan(0).WithResultError(Error.Validation("Limit", "Limit must be greater than 0."))
                                 .LessThanOrEqualTo(200).WithResultError(Error.Validation("Limit", "Limit must not exceed 200."));
        }
    }
}

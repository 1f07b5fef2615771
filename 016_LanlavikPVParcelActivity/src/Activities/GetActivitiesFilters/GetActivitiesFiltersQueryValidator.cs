/*
 * Validates an activity search query by combining the shared pagination rules with query-specific
 * ones. Every failure becomes an Error.Validation named after its property. HarvestYearId and
 * FieldIds are required together as "at least one": a query that has neither fails on both, and a
 * query that has either one passes.
 */
using FluentValidation;

using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivitiesFilters;

internal sealed class GetActivitiesFiltersQueryValidator : AbstractValidator<GetActivitiesFiltersQuery>
{
    public GetActivitiesFiltersQueryValidator(IValidator<IPaginationRequest> paginationValidator)
    {
        // Continue lets every rule run after an earlier failure, so one response lists all
        // problems.
        ClassLevelCascadeMode = CascadeMode.Continue;
        Include(paginationValidator);

        // Example: FieldIds = [x] with no HarvestYearId skips this rule, and the FieldIds rule
        // below passes.
        RuleFor(x => x.HarvestYearId).NotEmpty().When(x => x.FieldIds is not { Count: > 0 }).WithResultError(Error.Validation(nameof(GetActivitiesFiltersQuery.HarvestYearId), $"{nameof(GetActivitiesFiltersQuery.HarvestYearId)} must not be empty when FieldIds is not specified."));
        RuleFor(x => x.FieldIds).NotEmpty().When(x => GuidHelper.IsNullOrEmpty(x.HarvestYearId)).WithResultError(Error.Validation(nameof(GetActivitiesFiltersQuery.FieldIds), $"{nameof(GetActivitiesFiltersQuery.FieldIds)} must not be empty when HarvestYearId is not specified."));
        RuleFor(x => x.Sort).Sort(true, 50, 50d).WithResultError(Error.Validation(nameof(GetActivitiesFiltersQuery.Sort), "Invalid format for 'Sort' parameter. See the documentation for the expected format."));

        RuleFor(x => x.UserId).NotEmpty().WithResultError(Error.Validation(nameof(GetActivitiesFiltersQuery.UserId), $"{nameof(GetActivitiesFiltersQuery.UserId)} must not be empty."));
        // Zero and negative DomainId values fail.
        RuleFor(x => x.DomainId).GreaterThan(0).WithResultError(Error.Validation(nameof(GetActivitiesFiltersQuery.DomainId), $"{nameof(GetActivitiesFiltersQuery.DomainId)} must be greater than 0."));
        // Rejects any numeric value that is not defined in the Status enum type.
        RuleFor(x => x.Status).IsInEnum().WithResultError(Error.Validation(nameof(GetActivitiesFiltersQuery.Status), "Incorrect status value (expected range : 1-7)"));
        // Null is allowed; a value of Local or Unspecified kind is rejected even if its clock time
        // matches UTC.
        RuleFor(x => x.FromDateTime).Must(x => !x.HasValue || x.Value.Kind == DateTimeKind.Utc).When(x => x.FromDateTime != null).WithResultError(Error.Validation(nameof(GetActivitiesFiltersQuery.FromDateTime), "FromDateTime must be in UTC format."));
    }
}

/*
 * Checks the create command field by field, and each failed rule maps to its own result error,
 * which the handler returns before any other work.
 */
using FluentValidation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Create;

internal sealed class CreateRecalculateTfiTaskCommandValidator : AbstractValidator<CreateRecalculateTfiTaskCommand>
{
    public CreateRecalculateTfiTaskCommandValidator()
    {
        // Stop at class level ends validation at the first failed rule, so at most one error comes
        // back, checked in the order harvest year, domain, label, user.
        ClassLevelCascadeMode = CascadeMode.Stop;

        RuleFor(x => x.HarvestYearId)
            .NotEmpty()
            .WithResultError(IW.Errors.ResultErrors.CreateRecalculateTfiTask.HarvestYearIdEmpty);

        // A DomainId of zero or any negative value fails this rule.
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(IW.Errors.ResultErrors.CreateRecalculateTfiTask.DomainIdEmpty);

        // Only null is rejected here; an empty label passes.
        RuleFor(x => x.DataSetLabel)
            .NotNull()
            .WithResultError(IW.Errors.ResultErrors.CreateRecalculateTfiTask.DataSetLabelNull);

        RuleFor(x => x.UserId)
            .NotEmpty()
            .WithResultError(IW.Errors.ResultErrors.CreateRecalculateTfiTask.UserIdEmpty);
    }
}

/*
 * Validates that a request's Visibility is set. NotEmpty rejects the enum's default zero value,
 * and IsInEnum rejects any number that is not a declared member, each producing its own Error.
 */
namespace Lanlavik.PV.Shared.Validators
{
    using FluentValidation;
    using Lanlavik.PV.Shared.Enums;
    using Lanlavik.PV.Shared.ErrorHandler;
    using Lanlavik.PV.Shared.Requests;

    public class VisibilityValidator : AbstractValidator<IVisibilityRequest>
    {
        public VisibilityValidator()
        {
            RuleFor(x => x.Visibility)
                .NotEmpty()
                .WithResultError(Error.Validation("Visibility", "Visibility cannot be undefined."))
                .IsInEnum()
                .WithResultError(Error.Validation("Visibility", "Visibility must be a valid value [1-3]."));
        }
    }
}

/*
 * Rejects a GetActivity query that carries an empty activity or user Guid before the handler
 * checks permissions.
 */
using FluentValidation;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.GetActivity;

/// <summary>
/// Validateur d'une requête <see cref="GetActivityQuery">GetActivity</see>.
/// </summary>
internal sealed class GetActivityQueryValidator : AbstractValidator<GetActivityQuery>
{
    /// <summary>
    /// Constructeur.
    /// </summary>
    public GetActivityQueryValidator()
    {
        // With Stop, an empty ActivityId reports only its own error, and UserId is not checked.
        ClassLevelCascadeMode = CascadeMode.Stop;

        RuleFor(x => x.ActivityId)
            .NotEmpty()
                .WithResultError(ActivityErrors.EmptyId());
        RuleFor(x => x.UserId)
            .NotEmpty()
                .WithErrorCode("UserId");
    }

}

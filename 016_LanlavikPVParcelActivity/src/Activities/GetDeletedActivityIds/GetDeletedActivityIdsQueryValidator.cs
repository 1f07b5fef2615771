/*
 * Checks a deleted-activity-ids query before the handler reaches the repository: the domain must
 * be positive, the user Guid non-empty, and FromDateTime must pass IsUTCFormat.
 */
using FluentValidation;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.ParcelActivity.Activities.GetDeletedActivityIds;

/// <summary>
/// Validateur d'un record immuable <see cref="GetDeletedActivityIdsQuery">GetDeletedActivityIdsQuery</see>.
/// </summary>
internal sealed class GetDeletedActivityIdsQueryValidator : AbstractValidator<GetDeletedActivityIdsQuery>
{
    /// <summary>
    /// Constructeur.
    /// </summary>
    public GetDeletedActivityIdsQueryValidator()
    {
        // Only the first failing rule is reported, and the rules after it are skipped.
        ClassLevelCascadeMode = CascadeMode.Stop;

        // A DomainId of 0 or below fails here.
        RuleFor(x => x.DomainId)
            .GreaterThan(0)
                .WithErrorCode("DomainId")
                ;
        RuleFor(x => x.UserId)
            .NotEmpty()
                .WithErrorCode("UserId");
        RuleFor(x => x.FromDateTime)
            .IsUTCFormat()
                .WithErrorCode("FromDateTime");
    }
}

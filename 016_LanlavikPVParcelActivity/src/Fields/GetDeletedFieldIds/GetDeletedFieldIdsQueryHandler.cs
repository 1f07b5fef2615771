/*
 * Handles the query by validating it with FluentValidation and returning the failures as errors
 * when it is invalid. Otherwise it wraps, in a success result, the set that the field repository's
 * GetDeletedFieldIdsAsync returns for the query's DomainId and FromDateTime.
 */
using FluentValidation;
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ParcelActivity.Fields.GetDeletedFieldIds;

internal sealed class GetDeletedFieldIdsQueryHandler(
    IValidator<GetDeletedFieldIdsQuery> validator,
    IFieldRepository fieldRepository
) : IQueryHandler<GetDeletedFieldIdsQuery, IReadOnlySet<Guid>>
{
    public async Task<Result<IReadOnlySet<Guid>>> HandleAsync(GetDeletedFieldIdsQuery query, CancellationToken cancellationToken = default)
    {
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            // Validation runs first, so the repository is never called with an invalid query.
            return validationResult.ToErrors();
        }

        return Result.Success(
            await fieldRepository.GetDeletedFieldIdsAsync(query.DomainId, query.FromDateTime, cancellationToken));
    }
}

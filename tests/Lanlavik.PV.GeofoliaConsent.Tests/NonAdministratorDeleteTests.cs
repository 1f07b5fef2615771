/*
 * Runs GeofoliaConsentService.DeleteConsentsAsync for a user whom the Right fake denies every
 * right. Recording and fixed-answer fakes replace the Consent API, farms, fields and harvest
 * years. The expected calls trace the path taken: one list deletion for the fields of the
 * authorized farms across every harvest year, then one for the farms, and no whole-contract
 * deletion.
 */
using Lanlavik.PV.GeofoliaConsent.Business.IAdapter;
using Lanlavik.PV.GeofoliaConsent.Consents;
using Lanlavik.PV.GeofoliaConsent.Fields;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.Extensions.Logging.Abstractions;

namespace Lanlavik.PV.GeofoliaConsent.Tests;

public class NonAdministratorDeleteTests
{
    [Fact]
    public async Task A_non_administrator_withdraws_the_consents_of_the_fields_of_every_harvest_year_and_of_the_farms_but_not_the_domain()
    {
        Guid farm1 = Guid.NewGuid(), farm2 = Guid.NewGuid(), other = Guid.NewGuid(), year1 = Guid.NewGuid(), year2 = Guid.NewGuid(), contract = Guid.NewGuid();
        Field[] fields =
        [
            new() { Id = Guid.NewGuid(), FarmId = farm1, HarvestYearId = year1 },
            new() { Id = Guid.NewGuid(), FarmId = farm2, HarvestYearId = year2 },
            new() { Id = Guid.NewGuid(), FarmId = other, HarvestYearId = year1 },
        ];
        var consents = new ConsentCalls();
        // The null arguments work only while this delete path never touches those dependencies.
        var service = new GeofoliaConsentService(null!, null!, consents, new Farms([farm1, farm2]), new Fields(fields),
            new HarvestYears([year1, year2]), new NoRight(), NullLogger<GeofoliaConsentService>.Instance, null!, null!);

        var result = await service.DeleteConsentsAsync(contract, 7, default);

        Assert.True(result.IsSuccess);
        // The third field belongs to a farm the user is not authorized on. So only the first two
        // fields (years 1 and 2) go under concept 6, and the two farms under concept 12. Domain 7
        // is passed through, and the order of the two calls is part of the assertion.
        Assert.Equal(
            [(contract, 7, 6, $"{fields[0].Id},{fields[1].Id}"), (contract, 7, 12, $"{farm1},{farm2}")],
            consents.DeletedLists);
        Assert.False(consents.DeletedWholeContract);
    }

    sealed class ConsentCalls : IConsentAdapter
    {
        /// <summary>
        /// Each call is recorded as contract, domain, concept and the instance ids joined with
        /// commas, so one tuple compares a whole call.
        /// </summary>
        public List<(Guid, int, int, string)> DeletedLists = [];
        public bool DeletedWholeContract;

        public Task<Result<bool>> DeleteConsentsListAsync(Guid contractId, int domainId, int conceptId, List<Guid> conceptInstanceIds, CancellationToken cancellationToken)
        {
            DeletedLists.Add((contractId, domainId, conceptId, string.Join(",", conceptInstanceIds)));
            return Task.FromResult(Result.Success(true));
        }

        public Task<Result<bool>> DeleteConsentsAsync(List<Guid> contractIds, CancellationToken cancellationToken)
        {
            DeletedWholeContract = true;
            return Task.FromResult(Result.Success(true));
        }

        /// <summary>
        /// Reads and merges are not expected on this path; reaching one fails the test with
        /// NotSupportedException.
        /// </summary>
        public Task<Result<IPaginationOffset<ConsentDTO>>> GetConsentsAsync(ConsentInput consentInput, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<Result<bool>> MergeConsentsAsync(Guid contractId, ConsentDTO domainToAdd, List<ConsentDTO> farmsToAdd, List<ConsentDTO> fieldsToAdd, List<ConsentDTO> farmsToDelete, List<ConsentDTO> fieldsToDelete, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<Result<List<ConsentStatus>>> GetConsentedAsync(IEnumerable<Guid> contractIds, IEnumerable<string> conceptInstanceIds, int conceptId, CancellationToken cancellationToken) => throw new NotSupportedException();
    }

    sealed class HarvestYears(Guid[] ids) : IHarvestYearAdapter
    {
        /// <summary>
        /// Each harvest year is named after its own id.
        /// </summary>
        public Task<Result<List<HarvestYear>>> GetHarvestYearsAsync(CancellationToken cancellationToken) =>
            Task.FromResult(Result.Success(ids.Select(id => new HarvestYear { Id = id, Name = id.ToString() }).ToList()));
    }

    /// <summary>The Right API answering as it does for a user without the right asked for.</summary>
    sealed class NoRight : IRightAdapter
    {
        /// <summary>
        /// Every right asked for maps to false, so any right check this service makes comes out
        /// denied.
        /// </summary>
        public Task<Dictionary<string, bool>> GetRightsAsync(IEnumerable<HasRightParameter> rightParameters, CancellationToken cancellationToken = default) =>
            Task.FromResult(rightParameters.ToDictionary(r => r.RightId, _ => false));

        public Task<Lanlavik.Data.BusinessResult<List<string>>> GetConflictedRightsAsync(List<HasRightParameterWithErrorMessage> rightParameters, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<Result> CheckRightsAsync(IEnumerable<HasRightParameterWithErrorMessage> rightParameters, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }
}

using Lanlavik.PV.ExternalServices.Consent;

namespace PV.ExternalServices.Api.DataAccess.Database;

/// <summary>
/// Data management lookups of the consent tool: companies and farm groups of farms and domains,
/// read from the farm attachments.
/// </summary>
internal sealed class ConsentDataAccess(ExternalServicesDbContext dbContext) : IConsentDataAccess
{
    /// <summary>
    /// A domain reaches its companies through its active farms.
    /// </summary>
    public List<Guid> GetCompaniesFromDomains(List<int> domainIdsForCompany) =>
        dbContext.FarmAttachments
            .Where(f => f.IsActive && domainIdsForCompany.Contains(f.DomainId))
            .Select(f => f.CompanyId)
            .Distinct()
            .ToList();

    public List<Guid> GetCompaniesFromFarms(List<Guid> farmIdsForCompany) =>
        dbContext.FarmAttachments
            .Where(f => farmIdsForCompany.Contains(f.FarmId))
            .Select(f => f.CompanyId)
            .Distinct()
            .ToList();

    public List<Guid> GetFarmGroupsFromFarms(List<Guid> farmIdsForFarmGroup) =>
        dbContext.FarmAttachments
            .Where(f => farmIdsForFarmGroup.Contains(f.FarmId) && f.FarmGroupId != null)
            .Select(f => f.FarmGroupId!.Value)
            .Distinct()
            .ToList();
}

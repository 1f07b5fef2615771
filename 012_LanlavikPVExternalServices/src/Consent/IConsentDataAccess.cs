namespace Lanlavik.PV.ExternalServices.Consent;

/// <summary>
/// Data access operation for PV context.
/// </summary>
public interface IConsentDataAccess
{
    /// <summary>
    /// Gets the companies from domains using datamanagement.
    /// </summary>
    /// <returns>List of company Id.</returns>
    List<Guid> GetCompaniesFromDomains(List<int> domainIdsForCompany);

    /// <summary>
    /// Gets the companies from farms using datamanagement.
    /// </summary>
    /// <returns>List of company Id.</returns>
    List<Guid> GetCompaniesFromFarms(List<Guid> farmIdsForCompany);

    /// <summary>
    /// Gets the farm group identifier of a farm using datamanagement.
    /// </summary>
    /// <returns>List of farm group Id.</returns>
    List<Guid> GetFarmGroupsFromFarms(List<Guid> farmIdsForFarmGroup);
}

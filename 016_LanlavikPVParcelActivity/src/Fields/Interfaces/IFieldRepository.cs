using Lanlavik.PV.ParcelActivity.Fields.Entities;

namespace Lanlavik.PV.ParcelActivity.Fields.Interfaces;

/// <summary>
/// Reads deleted field ids and crop read models for a domain.
/// </summary>
public interface IFieldRepository
{
    /// <summary>
    /// Renvoi la liste des identifiants des entités supprimées d'après la date passée en paramètre.
    /// </summary>
    /// <param name="domainId">Identifiant du domaine.</param>
    /// <param name="fromDateTime">Date permettant de filtrer les identifiants des entités supprimées.</param>
    /// <param name="cancellationToken"> Un jeton permettant d'annuler cette opération sans hypothèque.</param>
    Task<IReadOnlySet<Guid>> GetDeletedFieldIdsAsync(int domainId, DateTime? fromDateTime = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Loads the crops of the fields matched by the filters, within the given domain.
    /// </summary>
    Task<List<CropReadModel>> LoadFieldCropsAsync(GetCropsFilters filters, int domainId);
}

using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Consent
{
  /// <summary>
  /// Contract operations scoped to a partner, returning Result in every case.
  /// </summary>
  public interface IPartnerContractService
  {
    /// <summary>
    /// Crée un contrat pour le partenaire defini
    /// </summary>
    /// <param name="partnerId">L'identifiant du partenaire</param>
    /// <param name="contract">Le contrat à enregistrer</param>
    /// <returns>Le contrat ajouté</returns>
    Task<Result<Contract>> CreateAsync(Guid partnerId, Contract contract);

    /// <summary>
    /// Récupère les contrats du partenaire defini
    /// </summary>
    /// <param name="partnerId">L'identifiant du partenaire</param>
    /// <returns>Liste des contrats </returns>
    Task<Result<List<Contract>>> GetAsync(Guid partnerId);

    /// <summary>
    /// Obsolete variant with the same signature as GetConceptActionValidityAsync below. Only the
    /// business rule behind it differs, so callers can switch without code changes.
    /// </summary>
    [Obsolete("Changement du comportement métier, doit passer par la focntion non obsolète")]
    Task<Result<bool>> GetConceptActionValidityAsyncObsolete(Guid contractId, string conceptId, string action, CancellationToken cancellationToken);

    /// <summary>
    /// Récupère si un couple couple concept code action est bien associé à un contrat
    /// </summary>
    /// <param name="contractId">L'identifiant du contrat</param>
    /// <param name="conceptId">L'identifiant du Concept</param>
    /// <param name="action">Le code action</param>
    /// <returns>Vrai si le couple est associé au contrat</returns>
    Task<Result<bool>> GetConceptActionValidityAsync(Guid contractId, string conceptId, string action, CancellationToken cancellationToken);

    /// <summary>
    /// Determine si le contrat est valide.
    /// </summary>
    /// <param name="contractId">L'id du contrat.</param>
    /// <param name="partnerId">L'id du partenaire.</param>
    Task<Result<ContractValidityResult>> IsContractValid(Guid contractId, Guid partnerId);
  }
}

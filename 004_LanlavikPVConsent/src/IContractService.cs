using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Consent
{
  /// <summary>
  /// Mixes older PVBusinessResult and synchronous methods with newer Result-based async ones. New
  /// callers should use the members not marked Obsolete.
  /// </summary>
  public interface IContractService
  {
    /// <summary>
    /// Crée un contrat pour le partenaire défini
    /// </summary>
    /// <param name="partnerId">L'identifiant du partenaire</param>
    /// <param name="contract">Le contrat à enregistrer</param>
    /// <returns>Le contrat ajouté</returns>
    [Obsolete("Mise au format nouvelle préco en pattern Result")]
    PVBusinessResult<Contract> CreateObsolete(Guid partnerId, Contract contract);

    /// <summary>
    /// Met à jour un contrat
    /// </summary>
    /// <param name="contractId">L'identifiant du contrat à modifier</param>
    /// <param name="contract">Le contrat à jour</param>
    /// <returns>Le contrat modifié</returns>
    [Obsolete("On n'utilise plus d'APIBR et changement de préco retour d'API")]
    PVBusinessResult<Contract> Update(Guid contractId, Contract contract);
    /// <summary>
    /// Result-based replacement for the obsolete Update above.
    /// </summary>
    Task<Result<Contract>> UpdateAsync(Guid contractId, Contract contract);

    /// <summary>
    /// Supprime le contrat d'un partenaire
    /// </summary>
    /// <param name="contractId">L'identifiant du contrat à supprimer</param>
    [Obsolete("On n'utilise plus d'APIBR et changement de préco retour d'API")]
    Task<PVBusinessResult> DeleteObsolete(Guid contractId);
    /// <summary>
    /// Result-based replacement for DeleteObsolete. It carries no payload, only success or errors.
    /// </summary>
    Task<Result> DeleteAsync(Guid contractId);

    /// <summary>
    /// Détermine si le contrat est valide
    /// </summary>
    /// <param name="contractId">L'identifiant du contrat</param>
    /// <param name="partnerId">L'identifiant du partenaire</param>
    /// <returns>Vrai si le contrat est valide</returns>
    [System.Obsolete("Modification du métier et du retour")]
    Result<bool> IsContractValidObsolete(Guid contractId, Guid partnerId);

    /// <summary>
    /// Récupère les contrats du partenaire défini
    /// </summary>
    /// <param name="partnerId">L'identifiant du partenaire</param>
    /// <returns>Liste des contrats </returns>
    PVBusinessResult<List<Contract>> Get(Guid partnerId);

    /// <summary>
    /// <para>On gère ici l'erreur quand un contrat n'existe pas, en anglais.</para>
    /// </summary>
    /// <param name="contractIds">Liste d'identifiants de contrat.</param>
    /// <returns>Liste d'erreur ne contenant que de ContractNotExist, sinon liste vide.</returns>
    List<Error> GetErrorsContractNotExisiting(List<Guid> contractIds);
  }
}

using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.Consent
{
  /// <summary>
  /// Every method returns a Result wrapper, so failures come back as errors in the result rather
  /// than as exceptions. Some operations keep an obsolete variant beside the current one; the
  /// obsolete update and delete return the consent, while the current DeleteAsync returns only a
  /// Result. The doc comment on GetConsentsAsync swaps the descriptions of conceptId and domainId:
  /// conceptId is the string concept key and domainId the integer domain. MergeRangeAsync takes one
  /// list describing the full desired state for a contract and domain, whereas MergeAsync takes
  /// explicit toAdd and toDelete lists. Both return the consents held after the merge.
  /// </summary>
  public interface IConsentService
  {
    /// <summary>
    /// <para>Récupère les tous les consentements filtrées par ContractId+ConceptId+DomainId.</para>
    /// <para>ContractIds de RFV, à utiliser pour DomainIdAction.Read</para>
    /// <para>Par defaut il renvoi la liste entière, mais se peut être paginé.</para>
    /// </summary>
    /// <param name="contractId">Id du contrat RFV</param>
    /// <param name="conceptId">Id du domaine sur lequel s'applique le contrat</param>
    /// <param name="domainId">Concepts partagé stocké.</param>
    /// <param name="paginationParameter">Paramètre de pagination.</param>
    /// <param name="cancellationToken">Reponse asynchrone.</param>
    /// <returns>Liste des Consentements d'un contrat filtrés par concept enregistré/consentis par le partenaire.</returns>
    Task<Result<IPaginationOffset<Consent>>> GetConsentsAsync(Guid contractId, string conceptId, int domainId, PaginationParameter paginationParameter, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Ajouter de nouvelles valeurs dans la liste des concepts consENTIS par un PV pour un ContractId donné.</para>
    /// </summary>
    /// <param name="consents">Liste des Consent à créer</param>
    /// <param name="cancellationToken">Reponse asynchrone.</param>
    /// <returns>Liste des consentements créée</returns>
    Task<Result<List<Consent>>> AddAsync(List<Consent> consents, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Mettre à jour les données de la table de consentement sur: </para>
    /// <para>Un consentement donné/un new ConceptValue.</para>
    /// </summary>
    /// <param name="consent">Consentement à modifier.</param>
    /// <param name="cancellationToken">Reponse asynchrone.</param>
    /// <returns>Consentement modifié</returns>
    [Obsolete("Nouvelle version du métier de mise à jour de consent a utiliser.")]
    Task<Result<Consent>> UpdateAsyncOboslete(Consent consent, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Mettre à jour les données de la table de consentement sur: </para>
    /// <para>Un consentement donné/un new ConceptValue.</para>
    /// </summary>
    /// <param name="consent">Consentement à modifier.</param>
    /// <param name="cancellationToken">Reponse asynchrone.</param>
    /// <returns>Consentement modifié</returns>
    Task<Result<Consent>> UpdateAsync(Consent consent, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Supprimer le consentement d'une liste d'une cellule: </para>
    /// <para>Un consentement donné/un new ConceptValue.</para>
    /// </summary>
    /// <param name="consent">Consentement à supprimer</param>
    /// <param name="cancellationToken">Reponse asynchrone.</param>
    /// <returns>Consentement supprimé</returns>
    [Obsolete("Nouvelle version du métier de suppression de consent a utiliser.")]
    Task<Result<Consent>> DeleteAsyncObsolete(Consent consent, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Supprimer le consentement d'une liste d'une cellule: </para>
    /// <para>Un consentement donné/un new ConceptValue.</para>
    /// </summary>
    /// <param name="consent">Consentement à supprimer</param>
    /// <param name="cancellationToken">Reponse asynchrone.</param>
    Task<Result> DeleteAsync(Consent consent, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Supprimer le consentement d'un couple contrat / domaine.</para>
    /// </summary>
    /// <param name="contractId">Id du contrat à supprimer</param>
    /// <param name="domainId">Id du domaine applicable.</param>
    /// <param name="cancellationToken">Reponse asynchrone.</param>
    /// <returns>Nombre d'enregistrement supprimé</returns>
    Task<Result> DeleteAllAsync(Guid contractId, int domainId, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Supprimer le consentement d'une liste d'une cellule: </para>
    /// <para>(ex: supprimer le consentement sur les adapteurs n°1 et 2 de l'équipement n°256, mais pas sur le ENERGY).</para>
    /// </summary>
    /// <param name="contractId">Id du contrat.</param>
    /// <param name="domainId">Id du domaine applicable.</param>
    /// <param name="conceptId">Id du concept.</param>
    /// <param name="conceptInstanceIds">Liste des instances de concept à supprimer</param>
    /// <param name="cancellationToken">Reponse asynchrone.</param>
    /// <returns>Nombre d'enregistrement supprimé</returns>
    Task<Result> DeleteListAsync(Guid contractId, int domainId, string conceptId, List<string> conceptInstanceIds, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Réaliser un merge à partir d'une liste de Consent.</para>
    /// <para>Cette fonction va permettre de mettre à jour la liste des Consent du domaine/code action envoyé en paramètre.</para>
    /// <para> Ex: je suis sur le RFV, l'utilisateur à la possibilité de consentir un ou plusieurs sites d'un domaine, </para>
    /// <para>mais aussi d'enlever ce consentement.</para>
    /// <para>MergeRangeAsync se charge du Merge entre les consentements RFV <=> Partner.</para>
    /// </summary>
    /// <param name="contractId">id du contrat.</param>
    /// <param name="domainId">id du domaine concerné.</param>
    /// <param name="consents">list de consentements à jour.</param>
    /// <param name="cancellationToken">Reponse asynchrone.</param>
    /// <returns> liste des consent finaux enregistrés.</returns>
    Task<Result<List<Consent>>> MergeRangeAsync(Guid contractId, int domainId, List<Consent> consents, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Réaliser un merge à partir d'une liste de Consent.</para>
    /// <para>Cette fonction va permettre de mettre à jour la liste des Consent à partir des deux collections envoyées.</para>
    /// <para> Ex: je suis sur le RFV, l'utilisateur à la possibilité de consentir un ou plusieurs sites d'un domaine, </para>
    /// <para>mais aussi d'enlever ce consentement de sites –Cas collection toDelete.</para>
    /// <para>MergeAsync se charge du Merge entre les consentements RFV <=> Partner.</para>
    /// </summary>
    /// <param name="contractId">id du contrat.</param>
    /// <param name="domainId">id du domaine concerné.</param> <param name="toAdd">list de consentements à ajouter.</param>
    /// <param name="toDelete">list de consentements à supprimer.</param> <param name="CancellationToken">Jeton d'annulation.</param>
    /// <returns>liste des consent finaux enregistrés.</returns>
    Task<Result<List<Consent>>> MergeAsync(Guid contractId, int domainId, List<Consent> toAdd, List<Consent> toDelete, CancellationToken cancellationToken);

    /// <summary>
    /// <para>Récupère l'état de consentement des instances de concept pour une liste de contrats.</para>
    /// </summary>
    /// <param name="contractIds">ids des contrats.</param>
    /// <param name="conceptId">id du concept.</param>
    /// <param name="domainId">id du domaine concerné.</param>
    /// <param name="conceptInstanceIds">ids des instances de concept.</param>
    /// <param name="cancellationToken">Jeton d'annulation.</param>
    /// <returns>liste des états de consentement.</returns>
    Task<Result<List<ConsentStatus>>> GetConsentedAsync(List<Guid> contractIds, string conceptId, int domainId, List<string> conceptInstanceIds, CancellationToken cancellationToken);
  }
}

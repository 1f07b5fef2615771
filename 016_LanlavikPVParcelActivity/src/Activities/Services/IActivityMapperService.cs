using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services;

/// <summary>
/// Service permettant la transformation de l'entité DTO Action en entité métier Activity.
/// </summary>
public interface IActivityMapperService
{
    /// <summary>
    /// Transforme l'entité DTO Action en entité métier Activity.
    /// </summary>
    /// <param name="action">L'entité DTO Action.</param>
    /// <param name="userId">L'id de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler l'opération de façon asynchrone.</param>
    /// <returns>L'entité métier Activity.</returns>
    Task<Activity> ToActivityAsync(ActionDTO action, Guid userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// S'occupe de remplir les propriétés principales de l'activité en fonction de l'interventions utilisé.
    /// </summary>
    /// <param name="action">Intervention.</param>
    /// <param name="userId">Iidentifiant de l'utilisateur connecté.</param>
    /// <param name="cancellationToken">Un jeton permettant d'annuler de façon asynchrone la tâche.</param>
    /// <returns>Retourne un objet actitivy avec uniquement comme propriété les propriétés principales d'un actitivy</returns>
    Task<ActivityCore> ToActivityCoreAsync(ActionDTO action, Guid userId, CancellationToken cancellationToken = default);
}

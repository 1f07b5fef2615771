using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Events;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;

/// <summary>
/// Définit un mécanisme de publication pour l'événement <see cref="RecalculateTfiTaskCreatedEvent"/>.
/// </summary>
public interface IRecalculateTfiTaskCreatedPublisher
{
    /// <summary>
    /// Publie l'événement <see cref="RecalculateTfiTaskCreatedEvent"/> de manière asynchrone.
    /// </summary>
    /// <param name="recalculateTfiTaskCreatedEvent">La donnée de l'événement de la création d'une tâche de recalcul des TFI à publier.</param>
    /// <param name="cancellationToken">Un jeton pour annuler l'opération de publication si nécessaire.</param>
    /// <returns>Une <see cref="Task"/> représentant l'opération de publication de l'événement.</returns>
    Task PublishAsync(RecalculateTfiTaskCreatedEvent recalculateTfiTaskCreatedEvent, CancellationToken cancellationToken);
}

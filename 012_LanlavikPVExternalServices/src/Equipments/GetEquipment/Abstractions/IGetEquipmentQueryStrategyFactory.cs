namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipment.Abstractions;

/// <summary>
/// Fabrique le stratège pour récupérer un matériel.
/// </summary>
public interface IGetEquipmentQueryStrategyFactory
{
    /// <summary>
    /// Crée la stratégie de récupération d'un matériel.
    /// </summary>
    /// <param name="query">Requête de récupération d'un matériel.</param>
    /// <returns>Stratégie de récupération d'un matériel.</returns>
    Task<IGetEquipmentQueryStrategy> CreateAsync(GetEquipmentQuery query);
}

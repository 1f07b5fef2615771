namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipments.Abstractions;

/// <summary>
/// Fabrique le stratège pour récupérer une liste de matériel.
/// </summary>
public interface IGetEquipmentsQueryStrategyFactory
{
    /// <summary>
    /// Builds the strategy for a paged equipment list from the query.
    /// </summary>
    Task<IGetEquipmentsQueryStrategy> CreateAsync(
        GetEquipmentsQuery query);
}

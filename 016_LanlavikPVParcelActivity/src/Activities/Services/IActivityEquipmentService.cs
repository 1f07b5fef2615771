using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services;

/// <summary>
/// Maps the equipment of an intervention to business entities.
/// </summary>
public interface IActivityEquipmentService
{
    /// <summary>
    /// Transforme les équipements associés à une intervention en entités métier.
    /// </summary>
    /// <param name="actionSupportEquipments">Les équipements d'une intervention à transformer.</param>
    /// <returns>Les entités métier associées aux équipements.</returns>
    IReadOnlyCollection<EquipmentActivity> ToActivityEquipments(IEnumerable<ActionSupportEquipmentDTO> actionSupportEquipments);
}

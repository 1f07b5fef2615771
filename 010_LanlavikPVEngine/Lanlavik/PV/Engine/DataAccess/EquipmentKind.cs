using Lanlavik.PV.Common.Equipment;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Equipment kind ids (PV_System.EquipmentKind) the action prints look for the first sprayer or spreader by:
    /// numbers of <see cref="EquipmentKindKinds"/>.
    /// </summary>
    public enum EquipmentKind
    {
        PlantProtectionProductsSpreading = EquipmentKindKinds.Spraying,
        Spreading = EquipmentKindKinds.Spreading
    }
}

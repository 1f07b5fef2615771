namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>
    /// Category of an equipment kind (the master of <see cref="EquipmentKindKinds"/>, named on its members by
    /// <see cref="MasterEnumValueAttribute"/>): it chooses the guidance defaults and the fields an equipment shows.
    /// </summary>
    public enum EquipmentCategory
    {
        None = 0,
        Tractor,
        SelfPropelled,
        TractorPulledEquipment,
        Traction
    }
}

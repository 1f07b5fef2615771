namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Where an equipment works relative to its vehicle (PV.EquipmentGuidance.PositionEquipmentId).</summary>
    public enum PositionEquipment
    {
        None = 0,
        BehindVehicle = 1
    }
}

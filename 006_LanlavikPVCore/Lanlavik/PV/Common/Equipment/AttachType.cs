namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>How an equipment is hitched to its vehicle (PV.EquipmentGuidance.AttachTypeId).</summary>
    public enum AttachType
    {
        None = 0,
        Attelage2Points = 1
    }
}

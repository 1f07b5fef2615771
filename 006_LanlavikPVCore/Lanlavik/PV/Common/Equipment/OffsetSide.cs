namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Side to which an equipment is offset from its vehicle's axis (PV.EquipmentGuidance.OffsetSideId).</summary>
    public enum OffsetSide
    {
        None = 0,
        Left = 1
    }
}

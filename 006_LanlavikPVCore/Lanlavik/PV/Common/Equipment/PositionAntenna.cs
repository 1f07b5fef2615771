namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Where the guidance antenna sits on the vehicle (PV.EquipmentGuidance.PositionAntennaId).</summary>
    public enum PositionAntenna
    {
        None = 0,
        Center = 1
    }
}

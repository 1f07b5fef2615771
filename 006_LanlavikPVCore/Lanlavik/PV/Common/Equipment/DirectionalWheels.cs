namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>The steering wheels of a vehicle (PV.EquipmentGuidance.DirectionalWheelsId).</summary>
    public enum DirectionalWheels
    {
        None = 0,
        FrontWheels = 1,
        FrontAndRearWheels = 2
    }
}

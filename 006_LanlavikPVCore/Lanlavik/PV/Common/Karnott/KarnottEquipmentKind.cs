namespace Lanlavik.PV.Common.Karnott
{
    /// <summary>Equipment categories of the Karnott device.</summary>
    public enum KarnottEquipmentKind
    {
        Semoirs,
        ApplicateursAero,
        Pulverisateurs
    }
}

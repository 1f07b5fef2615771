namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>How the sections of an equipment are sequenced (PV.EquipmentGuidance.SequencingModeId).</summary>
    public enum SequencingMode
    {
        None = 0,
        Independent = 1
    }
}

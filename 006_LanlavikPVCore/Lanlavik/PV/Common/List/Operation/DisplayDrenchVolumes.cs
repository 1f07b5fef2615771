namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>
    /// Whether an operation shows the drench volume of its actions (LookupOperation.DisplayDrenchVolume, a 0/1 flag the
    /// operation rules set: 0 for the kinds without one).
    /// </summary>
    public enum DisplayDrenchVolumes : short
    {
        Hidden = 0,
        Displayed = 1
    }
}

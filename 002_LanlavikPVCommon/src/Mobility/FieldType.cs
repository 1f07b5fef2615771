namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// The kind of a field of the PC format (its Type attribute), which gives the map object kind of the plots of its
    /// group: a plot with inputs, a sugarcane planting or cutting, a crop, a PPF. Numbers chosen from 1: a field with no
    /// Type reads as 0, which is no kind.
    /// </summary>
    public enum FieldType
    {
        Apport = 1,
        Plantation = 2,
        Cutting = 3,
        Culture = 4,
        PPF = 5
    }
}

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>
    /// The size of a label's font: the value is the font size itself (<see cref="LabelAspect.FontSize"/>), which the label
    /// aspect's view reads and writes through it.
    /// </summary>
    public enum LabelSize
    {
    }
}

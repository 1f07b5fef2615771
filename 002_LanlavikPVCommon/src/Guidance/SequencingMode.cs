namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>How the passes along a reference line are numbered (PV.ReferenceLine.SequencingMode).</summary>
    public enum SequencingMode
    {
        Independent = 0
    }
}

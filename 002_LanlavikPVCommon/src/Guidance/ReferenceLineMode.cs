namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>Kind of a reference line (PV.ReferenceLine.Mode); the server code names none of its values.</summary>
    public enum ReferenceLineMode
    {
    }
}

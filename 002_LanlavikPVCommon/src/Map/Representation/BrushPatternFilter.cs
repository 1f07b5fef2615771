namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>The query of the brush patterns' provider: it has no criterion (every pattern of the list is loaded).</summary>
    public class BrushPatternFilter
    {
    }
}

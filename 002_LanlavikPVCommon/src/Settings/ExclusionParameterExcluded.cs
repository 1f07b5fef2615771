namespace Lanlavik.PV.Common.Settings
{
    /// <summary>An exclusion parameter without distance: the objects of the kind are excluded or not.</summary>
    public class ExclusionParameterExcluded : ExclusionParameterBase
    {
        public bool IsExcluded { get; set; }
    }
}

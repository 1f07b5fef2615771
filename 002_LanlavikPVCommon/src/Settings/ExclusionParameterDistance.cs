namespace Lanlavik.PV.Common.Settings
{
    /// <summary>An exclusion parameter handled with a distance around the objects of the kind.</summary>
    public class ExclusionParameterDistance : ExclusionParameterBase
    {
        public double Distance { get; set; }
    }
}

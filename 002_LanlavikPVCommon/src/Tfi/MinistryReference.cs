namespace Lanlavik.PV.Common.Tfi
{
    /// <summary>A coded reference of the ministry service (segment, unit, warning).</summary>
    public class MinistryReference
    {
        public string Id { get; set; }

        public string Label { get; set; }
    }
}

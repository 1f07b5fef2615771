namespace Lanlavik.PV.Common.Third
{
    /// <summary>Description shared by all third parties.</summary>
    public class ThirdDescription
    {
        public string Name { get; set; }
    }
}

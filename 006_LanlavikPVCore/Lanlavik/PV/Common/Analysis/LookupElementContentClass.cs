namespace Lanlavik.PV.Common.Analysis
{
    /// <summary>A content class of an analysed element (PV_System.ElementContentClass: very low, low, ...) in a
    /// lookup.</summary>
    public class LookupElementContentClass
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}

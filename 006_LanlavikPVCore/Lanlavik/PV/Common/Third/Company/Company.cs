namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>A company (third party).</summary>
    public class Company : Lanlavik.PV.Common.Third.Third
    {
        /// <summary>What the company adds to a third: its kind and the bitmaps of its printed pages.</summary>
        public CompanyDescription Description { get; set; } = new CompanyDescription();
    }
}

namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>A company (third party).</summary>
    public class Company : Lanlavik.PV.Common.Third.Third
    {
    }
}

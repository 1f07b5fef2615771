namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>An external third (client, supplier...) of a company or a farm group.</summary>
    public class ExternalThird : Lanlavik.PV.Common.Third.Third
    {
        public ExternalThirdDescription Description { get; set; } = new ExternalThirdDescription();
    }
}

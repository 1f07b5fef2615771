namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A farm, a third party.</summary>
    public class Farm : Lanlavik.PV.Common.Third.Third
    {
        public FarmDescription Description { get; set; } = new FarmDescription();
    }
}

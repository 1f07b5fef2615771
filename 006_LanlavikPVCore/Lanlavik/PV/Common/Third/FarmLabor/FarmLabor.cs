namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>A farm labor (farmer or worker), a third party; it may be attached to a user of the application.</summary>
    public class FarmLabor : Lanlavik.PV.Common.Third.Third
    {
        public FarmLaborDescription Description { get; set; } = new FarmLaborDescription();
    }
}

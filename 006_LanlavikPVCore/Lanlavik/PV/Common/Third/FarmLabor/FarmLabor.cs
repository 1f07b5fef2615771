namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>A farm labor (farmer or worker), a third party; it may be attached to a user of the application.</summary>
    public class FarmLabor : Lanlavik.PV.Common.Third.Third
    {
        public FarmLaborDescription Description { get; set; } = new FarmLaborDescription();

        /// <summary>Rights of the farm labor on the farm groups.</summary>
        public ThirdFarmGroupRightCollection FarmGroupRights { get; set; }
    }
}

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    /// <summary>A labor of a company, a third party; it may be attached to a user of the application.</summary>
    public class CompanyLabor : Lanlavik.PV.Common.Third.Third
    {
        public CompanyLaborDescription Description { get; set; } = new CompanyLaborDescription();

        public ThirdFarmGroupRightCollection FarmGroupRights { get; set; } = new ThirdFarmGroupRightCollection();
    }
}

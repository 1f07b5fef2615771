namespace Lanlavik.PV.Common.Right
{
    /// <summary>Level at which the right of a function is linked to the right of another function (stored as RightsLinkLevelId).</summary>
    /// <remarks>Numbers: domain and farm group are 1 and 2, the sheet levels 007's label query keeps ("RightsLinkLevelId IN (1, 2)").
    /// Company and Ctk are the names 001's farm-group display rules give where 003's same rules name Farm and FarmAndThird.</remarks>
    public enum RightLinkLevel
    {
        None = 0,
        Domain = 1,
        FarmGroup = 2,
        Farm = 3,
        FarmAndThird = 4,
        Sheet = 5,
        MultiFarm = 6,
        SuperAdmin = 7,
        Company = Farm,
        Ctk = FarmAndThird
    }
}

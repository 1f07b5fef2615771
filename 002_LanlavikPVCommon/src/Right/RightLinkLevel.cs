namespace Lanlavik.PV.Common.Right
{
    /// <summary>Level at which the right of a function is linked to the right of another function.</summary>
    public enum RightLinkLevel
    {
        None = 0,
        Domain = 1,
        FarmGroup = 2,
        Company = 3,
        Ctk = 4
    }
}

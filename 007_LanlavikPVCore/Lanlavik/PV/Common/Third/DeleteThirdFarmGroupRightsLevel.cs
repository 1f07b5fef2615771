namespace Lanlavik.PV.Common.Third
{
    /// <summary>Whose farm-group rights a delete removes: those of thirds, or those given on farm groups.</summary>
    public enum DeleteThirdFarmGroupRightsLevel
    {
        Third = 0,
        FarmGroup = 1
    }
}

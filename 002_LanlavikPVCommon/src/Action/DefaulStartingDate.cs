namespace Lanlavik.PV.Common.Action
{
    /// <summary>The starting date a new action gets (PV.ActionUserSettings.DefaultStartingDateId).</summary>
    public enum DefaulStartingDate
    {
        CurrentDay = 1,
        LastInputDate = 2,
        LastActionDate = 3,
        DefaultCurrentDate = 4,
        CurrentUseAndSaveSelectedDate = 5
    }
}

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// Whether a printed document is stamped with the system date (the value of UniqueFieldsParameters.SetSystemDateTime,
    /// which the screens set to 1 on the /R:SetSystemDateTime switch).
    /// </summary>
    public enum SetSystemDateTimeKind : short
    {
        No = 0,
        Yes = 1
    }
}

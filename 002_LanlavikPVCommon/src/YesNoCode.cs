namespace Lanlavik.PV.Common
{
    /// <summary>A yes/no setting stored as a number (the settings' short flags: 0 no, 1 yes).</summary>
    public enum YesNoCode
    {
        No = 0,
        Yes = 1
    }
}

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// The values of a yes/no setting stored as a number (the settings' short flags, such as the group printing's PDF
    /// name parts).
    /// </summary>
    public static class NumberBool
    {
        /// <summary>The setting is off.</summary>
        public const short No = 0;
    }
}

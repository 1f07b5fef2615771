namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The values of the yes/no columns stored as small integers (the crops' and varieties' IsVisible: 1 shown, 0 hidden).
    /// </summary>
    public static class YesNoInteger
    {
        public const short No = 0;

        public const short Yes = 1;
    }
}

namespace Lanlavik.PV.Common
{
    /// <summary>The two values of an on/off flag stored as a short (IsVisible...).</summary>
    public static class FlagConstants
    {
        public const short Off = BoolShort.False;

        public const short On = BoolShort.True;
    }
}

namespace Lanlavik.PV.Common
{
    /// <summary>The two values of a yes/no flag stored as a short (IsVisible, IsLocked...).</summary>
    public static class BoolShort
    {
        public const short False = 0;

        public const short True = 1;

        /// <summary>Whether the flag is set (True).</summary>
        public static bool IsTrue(short value)
        {
            return value == True;
        }

        /// <summary>Whether the flag is not set (False).</summary>
        public static bool IsFalse(short value)
        {
            return value == False;
        }
    }
}

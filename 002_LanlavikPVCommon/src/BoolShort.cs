namespace Lanlavik.PV.Common
{
    /// <summary>The two values of a yes/no flag stored as a short (IsVisible, IsLocked...).</summary>
    public static class BoolShort
    {
        public const short False = 0;

        public const short True = 1;

        public const short IsFalse = False;

        public const short IsTrue = True;
    }
}

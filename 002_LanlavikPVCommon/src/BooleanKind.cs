namespace Lanlavik.PV.Common
{
    /// <summary>The values of the smallint yes/no columns (a sheet kind's IsVirtualSheet, a botanical species'
    /// IsInGpeStadeCAU...): constants of the column's type, compared with it as they stand; -1, as the readers default it,
    /// is neither.</summary>
    public static class BooleanKind
    {
        public const short False = 0;

        public const short True = 1;

        public const short No = False;

        public const short Yes = True;
    }
}

namespace Lanlavik.PV.Common
{
    /// <summary>Indent levels of the joined tables in a built query: In1 for a table joined to the main one, In2 for a table joined to that one, and so on.</summary>
    public static class TableLevels
    {
        public const int In1 = 1;
        public const int In2 = 2;
        public const int In3 = 3;
    }
}

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The values of a yes/no flag kept as a smallint column (the plot filter settings' flags): 1 for yes, 0 for no.
    /// </summary>
    public static class ShortBoolean
    {
        public const short False = 0;
        public const short True = 1;
    }
}

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Character set of a text/CSV file.</summary>
    public enum CharSystem
    {
        Ansi,
        UTF8 = 1,
        Unicode = 2
    }
}

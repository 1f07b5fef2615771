namespace Lanlavik.PV.Core
{
    /// <summary>
    /// How a screen was opened, which decides what it loads and offers: by default or from the default filter settings
    /// (a selection), for an export, a print, a delivery note, the web, its parameters, a file or the launcher.
    /// </summary>
    public enum LaunchMode
    {
        None = 0,
        Default = 1,
        DefaultFilterSettings = 2,
        Delivery = 3,
        Export = 4,
        File = 5,
        Launcher = 6,
        Parameters = 7,
        Print = 8,
        Web = 9
    }
}

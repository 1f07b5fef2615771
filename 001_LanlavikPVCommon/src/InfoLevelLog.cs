namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Level of a business entry of a task log; the order matters: Warning and above mark what was not imported.
    /// </summary>
    public enum InfoLevelLog
    {
        Debug = 0,
        /// <summary>A title (level one of the log tree).</summary>
        Title = 1,
        Info = 2,
        Information = Info,
        Comment = 3,
        Medium = 4,
        Warning = 5,
        Error = 6
    }
}

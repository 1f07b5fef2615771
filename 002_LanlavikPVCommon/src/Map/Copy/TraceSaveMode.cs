namespace Lanlavik.PV.Common.Map.Copy
{
    /// <summary>
    /// What a copy to plots or islets saves: the whole objects, or only their trace when the destination farm and year
    /// already hold some.
    /// </summary>
    public enum TraceSaveMode
    {
        Complete = 0,

        TraceOnly = 1,
    }
}

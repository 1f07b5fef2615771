namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// What a copy to plots or islets, or an import, saves: the whole objects, or only their trace (for a copy, when the
    /// destination farm and year already hold some). The map's copy and the import's wizard both name it through this
    /// namespace.
    /// </summary>
    public enum TraceSaveMode
    {
        Complete = 0,

        TraceOnly = 1,

        /// <summary>Only the trace (the import's name of <see cref="TraceOnly"/>).</summary>
        IsOnlyTrace = TraceOnly,
    }
}

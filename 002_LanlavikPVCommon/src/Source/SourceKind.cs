namespace Lanlavik.PV.Common.Source
{
    /// <summary>
    /// The kind of a source, stored as its number in the source rows (SourceKindId). The first commit names two kinds and
    /// gives no numbers: Unknown (no kind, every kind in a filter) is 0, the software trackers 1.
    /// </summary>
    public enum SourceKind
    {
        Unknown = 0,
        SoftwareTracker = 1
    }
}

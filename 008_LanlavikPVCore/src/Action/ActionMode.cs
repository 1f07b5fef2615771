namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// The values of a management setting of the plot settings (whether the SPE surfaces of a kind, or the buffer zones,
    /// are managed), as the action screen compares them: stored as a short, 0 when the management is off.
    /// </summary>
    public static class ActionMode
    {
        /// <summary>The management is off.</summary>
        public const short Inactive = 0;
    }
}
